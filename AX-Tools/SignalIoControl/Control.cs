/*
 * Polls a connected driver for the on/off state of its I/O signals and publishes the decoded bits
 * through public properties. Start picks one of two polling loops by driver class. Each loop reads
 * raw hex strings over the ValrivelComm link about every 300 ms. On the first failed or too-short
 * read the loop stops and sets Status to Err; otherwise it decodes the strings into the input and
 * output arrays and the EMG2 and safety flags. Stop clears the run flag that the loop checks
 * before each pass. GetIoLabelParam separately reads a fixed list of parameters into a dictionary.
 */
using System;
using System.Collections.Generic;

using ResourceManager;
using ValrivelCommLibrary;
using System.Threading.Tasks;
using System.Threading;

namespace SignalIoControl
{
  public class Control
  {
    /// <summary>
    /// Every read below goes through the ValrivelComm instance that the resource manager exposes.
    /// </summary>
    public Control( ResourceManager.ResourceManager resource , DriverInfo driverInfo )
    {
      _resource = resource;
      _driverInfo = driverInfo;
      this.AppName = _resource.getLanguage( @"RES_ID_APPNAME" );
      _valrivel = _resource.ValrivelComm;
    }

    private readonly ResourceManager.ResourceManager _resource;
    private readonly DriverInfo _driverInfo;
    private readonly ValrivelComm _valrivel;

    /// <summary>
    /// Raw strings from the last GetAxdIO pass. RunAxd hands them to the decoders within the same
    /// pass.
    /// </summary>
    private string _portValue;
    private string _inputValue;
    private string _outputValue;

    /// <summary>
    /// Raw replies from the last GetIO pass, decoded by GetOnOff. Each holds at least four
    /// characters once GetIO returns true.
    /// </summary>
    public string Cmd5Value { get; private set; }
    public string Cmd33Value { get; private set; }
    public string Cmd49Value { get; private set; }
    public bool IsEMG2On { get; private set; }

    public bool IsSafety1 { get; private set; }
    public bool IsSafety2 { get; private set; }
    public bool IsOutputSto { get; private set; }

    /// <summary>
    /// Index i holds signal bit i. The array sizes fix how many bits each decoder writes.
    /// </summary>
    public bool[] IsInputSgnalOn { get; private set; } = new bool[ 16 ];
    public bool[] IsOutputSgnalOn { get; private set; } = new bool[ 18 ];

    /// <summary>
    /// Cleared by Stop and read by the polling loop at the top of each pass.
    /// </summary>
    private bool _runFlg = false;
    public bool IsTsThMuXs = false;

    private readonly string AppName = string.Empty;
    private readonly string CMD5 = @"E080008";
    private readonly string CMD33 = @"E080004";
    private readonly string CMD49 = @"5FFFFC0";
    private readonly int EMG2_PRM = 1022;
    private readonly int PORT_PRM = 1024;
    private readonly int INPUT_PRM = 1025;
    private readonly int OUTPUT_PRM = 1026;


    /// <summary>
    /// Parameter numbers read in order by GetIoLabelParam. Index 0 (36) is requested without hex
    /// formatting. The values are distinct, so Dictionary.Add never meets a duplicate key.
    /// </summary>
    private readonly int[] prmArr = { 36, 52, 53, 54, 56, 57, 58 };

    public SignalIoData.RUN_STATUS_TYPE Status = SignalIoData.RUN_STATUS_TYPE.Stop;
    /// <summary>
    /// driverClass 0 selects Run and any other value selects RunAxd. The loop runs on the thread
    /// pool, so Start returns at once.
    /// </summary>
    public void Start( short driverClass = 0 )
    {
      _runFlg = true;
      Status = SignalIoData.RUN_STATUS_TYPE.Start;
      if( driverClass == 0 )
      {
        Task.Run( () => Run() );
      }
      else
      {
        Task.Run( () => RunAxd() );
      }
    }
    private void Run()
    {
      // The driver type is checked once per Start, and it decides whether EMG2 is read on each
      // pass.
      IsTsThMuXs = IsTsThMuXsDriver();
      while( _runFlg == true )
      {
        // A failed read ends this loop. Status stays Err until Start or Stop changes it.
        if( GetIO() == false )
        {
          Status = SignalIoData.RUN_STATUS_TYPE.Err;
          return;
        }
        GetOnOff( Cmd5Value , Cmd33Value , Cmd49Value );
        if( IsTsThMuXs == true )
        {
          IsEMG2On = GetEMG2();
        }

        Thread.Sleep( 300 );
      }
    }
    private void RunAxd()
    {
      while( _runFlg == true )
      {
        if( GetAxdIO() == false )
        {
          Status = SignalIoData.RUN_STATUS_TYPE.Err;
          return;
        }
        GetAxdOnOff( _inputValue , _outputValue );
        // The EMG2 flag and the safety flags are decoded from the same port string read in this
        // pass.
        IsEMG2On = GetAxdEMG2( _portValue );
        UpdateSTO( _portValue );
        Thread.Sleep( 300 );
      }
    }

    public void Stop()
    {
      // The loop finishes its current pass and sleep before it sees the flag, so properties can
      // still change briefly after Stop returns.
      _runFlg = false;
      Status = SignalIoData.RUN_STATUS_TYPE.Stop;
    }
    /// <summary>
    /// Reads three replies in a fixed order. A nonzero Result returns at once, so values not yet
    /// read keep those of the previous pass.
    /// </summary>
    private bool GetIO()
    {
      ValrivelCommResult result;
      result = _valrivel.L2_BrakeStatusOut( CMD5 );
      if( result.Result != 0 )
      {
        return false;
      }
      Cmd5Value = result.Value;

      result = _valrivel.L2_BrakeStatusOut( CMD33 );
      if( result.Result != 0 )
      {
        return false;
      }
      Cmd33Value = result.Value;

      result = _valrivel.L2_BrakeStatusOut( CMD49 );
      if( result.Result != 0 )
      {
        return false;
      }
      Cmd49Value = result.Value;

      // GetOnOff indexes only characters 0 to 3, so four characters are the minimum.
      if( Cmd5Value.Length < 4 || Cmd33Value.Length < 4 || Cmd49Value.Length < 4 )
      {
        return false;
      }
      return true;
    }
    /// <summary>
    /// Treats the first four hex characters of each reply as a 16-bit value whose character 3 is
    /// the lowest nibble. Bit ec sits in character 3 - ec/4 at position ec%4. For example, ec = 5
    /// gives character 2, bit 1; if that character is '6' (0110), the bit is 1.
    /// </summary>
    private void GetOnOff( string cmd5Value , string cmd33Value , string cmd49Value )
    {
      int bit;
      int ec = 0;
      // Only input bits 0 to 13 are set here. Entries 14 and 15 keep whatever an earlier pass
      // left.
      for( int i = 0 ; i < 14 ; i++ )
      {
        int a1 = 3 - ec / 4;
        int a2 = ec % 4;
        bit = Bits( cmd5Value[ a1 ] , a2 );
        if( ec == 12 ) //bit12 is negative
        {
          if( bit != 0 ) bit = 0;
          else bit = 1;
        }
        if( bit != 0 )
        {
          IsInputSgnalOn[ i ] = true;
        }
        else
        {
          IsInputSgnalOn[ i ] = false;
        }
        ec++;
      }
      ec = 0;
      for( int i = 0 ; i < 16 ; i++ )
      {
        int a1 = 3 - ec / 4;
        int a2 = ec % 4;
        bit = Bits( cmd33Value[ a1 ] , a2 );
        if( ec == 11 || ec == 12 ) //bit11, bit12 is negative
        {
          if( bit != 0 ) bit = 0;
          else bit = 1;
        }
        if( bit != 0 )
        {
          IsOutputSgnalOn[ i ] = true;
        }
        else
        {
          IsOutputSgnalOn[ i ] = false;
        }
        ec++;
      }
      // Outputs 16 and 17 come from bits 13 and 14 of the third reply. Ec 13 gives character 0,
      // bit 1; ec 14 gives character 0, bit 2.
      ec = 13;
      for( int i = 16 ; i < 18 ; i++ )
      {
        int a1 = 3 - ec / 4;
        int a2 = ec % 4;
        bit = Bits( cmd49Value[ a1 ] , a2 );
        if( bit != 0 )
        {
          IsOutputSgnalOn[ i ] = true;
        }
        else
        {
          IsOutputSgnalOn[ i ] = false;
        }
        ec++;
      }
    }

    /// <summary>
    /// Follows the same pattern as GetIO. The length limits keep the Substring calls in GetAxdOnOff
    /// (characters 0 to 7), GetAxdEMG2 (2 to 3) and UpdateSTO (16 to 17) inside the strings.
    /// </summary>
    private bool GetAxdIO()
    {
      ValrivelCommResult result;
      result = _valrivel.L9_ParamDataOut( PORT_PRM , true );
      if( result.Result != 0 )
      {
        return false;
      }
      _portValue = result.Value;

      result = _valrivel.L9_ParamDataOut( INPUT_PRM , true );
      if( result.Result != 0 )
      {
        return false;
      }
      _inputValue = result.Value;

      result = _valrivel.L9_ParamDataOut( OUTPUT_PRM , true );
      if( result.Result != 0 )
      {
        return false;
      }
      _outputValue = result.Value;

      if( _portValue.Length < 18 || _inputValue.Length < 17 || _outputValue.Length < 17 )
      {
        return false;
      }
      return true;
    }
    /// <summary>
    /// Parses the first eight hex characters as a 32-bit int and takes bit i counting from the
    /// lowest bit. If the text does not parse, TryParse leaves the value at 0.
    /// </summary>
    private void GetAxdOnOff( string inputValue , string outputValue )
    {
      int bit;
      int.TryParse( inputValue.Substring( 0 , 8 ) , System.Globalization.NumberStyles.HexNumber , null , out int inValue );
      for( int i = 0 ; i < 16 ; i++ )
      {
        bit = ( inValue >> i ) & 1;
        if( i == 12 ) //bit12 is negative
        {
          if( bit != 0 ) bit = 0;
          else bit = 1;
        }
        if( bit != 0 )
        {
          IsInputSgnalOn[ i ] = true;
        }
        else
        {
          IsInputSgnalOn[ i ] = false;
        }
      }

      int.TryParse( outputValue.Substring( 0 , 8 ) , System.Globalization.NumberStyles.HexNumber , null , out int outValue );
      for( int i = 0 ; i < 18 ; i++ )
      {
        bit = ( outValue >> i ) & 1;
        // Output bits 11 and 12 are stored inverted, as in GetOnOff.
        if( i == 11 || i == 12 ) //bit11, bit12 is negative
        {
          if( bit != 0 ) bit = 0;
          else bit = 1;
        }
        if( bit != 0 )
        {
          IsOutputSgnalOn[ i ] = true;
        }
        else
        {
          IsOutputSgnalOn[ i ] = false;
        }
      }
    }

    /// <summary>
    /// Tests bit 1 of the first hex character of one parameter; a clear bit means EMG2 is on. A
    /// failed or empty read returns false, the same as a set bit.
    /// </summary>
    public bool GetEMG2()
    {
      ValrivelCommResult result;
      result = _valrivel.L9_ParamDataOut( EMG2_PRM , true );
      if( result.Result != 0 )
      {
        return false;
      }
      if( result.Value.Length < 1 )
      {
        return false;
      }
      if( Bits( result.Value[ 0 ] , 1 ) == 0 )
      {
        return true;
      }
      return false;
    }
    /// <summary>
    /// Takes characters 2 and 3 as one byte and returns true when bit 2 is clear. For example, "3B"
    /// is 0011 1011; bit 2 is 0, so the result is true.
    /// </summary>
    public bool GetAxdEMG2( string portValue )
    {
      int.TryParse( portValue.Substring( 2 , 2 ) , System.Globalization.NumberStyles.HexNumber , null , out int value );
      if( ( ( value >> 2 ) & 1 ) == 0 )
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Takes characters 16 and 17 as one byte and maps bits 5, 6 and 7 to IsSafety1, IsSafety2 and
    /// IsOutputSto. For example, "A0" is 1010 0000, which sets IsSafety1 and IsOutputSto and clears
    /// IsSafety2.
    /// </summary>
    public void UpdateSTO( string portValue )
    {
      int.TryParse( portValue.Substring( 16 , 2 ) , System.Globalization.NumberStyles.HexNumber , null , out int value );

      if( ( ( value >> 5 ) & 1 ) != 0 )
      {
        IsSafety1 = true;
      }
      else
      {
        IsSafety1 = false;
      }

      if( ( ( value >> 6 ) & 1 ) != 0 )
      {
        IsSafety2 = true;
      }
      else
      {
        IsSafety2 = false;
      }

      if( ( ( value >> 7 ) & 1 ) != 0 )
      {
        IsOutputSto = true;
      }
      else
      {
        IsOutputSto = false;
      }
    }


    /// <summary>
    /// Returns bit j, counting from 0 as the lowest, of one hex digit. For example, 'C' is 12
    /// (1100), so j = 2 gives 1. Convert.ToInt32 throws FormatException on a non-hex character.
    /// </summary>
    public static int Bits( char c , int j )
    {
      var h = Convert.ToInt32( c.ToString() , 16 );
      return ( h >> j ) & 1;
    }

    /// <summary>
    /// Returns true for any of the four listed driver types.
    /// </summary>
    public bool IsTsThMuXsDriver()
    {
      if( _resource.ConnectDriverType == ResourceManager.ResourceManager.TS_TYPE )
      {
        return true;
      }
      if( _resource.ConnectDriverType == ResourceManager.ResourceManager.TH_TYPE )
      {
        return true;
      }
      if( _resource.ConnectDriverType == ResourceManager.ResourceManager.MU_TYPE )
      {
        return true;
      }
      if( _resource.ConnectDriverType == ResourceManager.ResourceManager.XS_TYPE )
      {
        return true;
      }
      return false;
    }
    /// <summary>
    /// Also refreshes IsTsThMuXs as a side effect. Every parameter in prmArr gets a key, and a
    /// failed read stores "0".
    /// </summary>
    public Dictionary<int , String> GetIoLabelParam()
    {
      IsTsThMuXs = IsTsThMuXsDriver();

      var prmValue = new Dictionary<int , String>();
      if( IsTsThMuXs == true || ResourceManager.DriverTypeManager.IsAXDDriver( _driverInfo.DriverType ) == true )
      {
        for( int i = 0 ; i < prmArr.Length ; i++ )
        {
          var hex = true;
          if( i == 0 ) hex = false;
          var result = _valrivel.L9_ParamDataOut( prmArr[i] , hex );
          if( result.Result == 0 )
          {
            prmValue.Add( prmArr[i] , result.Value );
          }
          else
          {
            prmValue.Add( prmArr[i] , @"0" );
          }
        }
      }
      else
      {
        // In this branch only parameter 36 keeps its read value. The other six are stored as "0"
        // whatever the read returns.
        for( int i = 0 ; i < prmArr.Length ; i++ )
        {
          var result = _valrivel.L9_ParamDataOut( prmArr[i] , false );
          if( result.Result == 0 && i == 0 )
          {
            prmValue.Add( prmArr[i] , result.Value );
          }
          else
          {
            prmValue.Add( prmArr[i] , @"0" );
          }
        }
      }
      return prmValue;
    }
  }
}
