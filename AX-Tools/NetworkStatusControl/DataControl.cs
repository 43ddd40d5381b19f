/*
 * Polls a communication object every 300 ms on a background task for four parameter values and
 * keeps the latest raw strings in fields. It splits two of them into word arrays and decodes hex
 * bit fields of the other two into input and output on/off arrays for callers to read. Start sets
 * the run flag and launches the loop, and Stop clears it. Status reports Start, Stop or Err. Err
 * is set when a word read fails or is too short, which also ends the loop.
 */
using ValrivelCommLibrary;
using ResourceManager;
using System.Globalization;
using System.Threading.Tasks;

namespace NetworkStatusControl
{
    public class DataControl
    {
        private readonly ResourceManager.ResourceManager _resource;
        private readonly ValrivelComm _valrivel;

        private bool _runFlg;

        private string _inputIoValue;
        private string _outputIoValue;
        private string _inputWordValue;
        private string _outputWordValue;

        /// <summary>
        /// Used in place of a failed I/O read; both eight-character hex fields then parse as zero,
        /// so every signal reads off instead of the loop stopping.
        /// </summary>
        private const string ERR_VAL = "00000000000000000";

        public NetworkStatusData.RUN_STATUS_TYPE Status = NetworkStatusData.RUN_STATUS_TYPE.Stop;

        /// <summary>
        /// Parameter numbers passed to L9_ParamDataOut: the first two give the I/O bit fields and
        /// the last two give the word strings.
        /// </summary>
        private readonly int INPUT_IO_PRM1 = 1025;
        private readonly int OUTPUT_IO_PRM1 = 1026;
        private readonly int INPUT_PRM2 = 1027;
        private readonly int OUTPUT_PRM2 = 1028;

        /// <summary>
        /// Thirteen input flags, overwritten in place from the polling task in the fixed bit order
        /// set by GetOnOff.
        /// </summary>
        public bool[] InputSgnalOn { get; private set; } = new bool[13];

        public bool[] OutputSgnalOn { get; private set; } = new bool[2];

        public string[] InputWord { get; private set; } = new string[8];

        public string[] OutputWord { get; private set; } = new string[7];

        public DataControl(ResourceManager.ResourceManager resource)
        {
            _resource = resource;
            _valrivel = _resource.ValrivelComm;
        }

        /// <summary>
        /// Returns at once; polling runs on a thread-pool task, so Status and the arrays change
        /// afterwards, not during this call.
        /// </summary>
        public void Start(short driverClass = 0)
        {
            _runFlg = true;
            Status = NetworkStatusData.RUN_STATUS_TYPE.Start;

            Task.Run(() =>
            {
                RunAxd();
            });
        }

        private void RunAxd()
        {
            // Order matters: GetIoData fills the four fields that GetWordData and GetOnOff read.
            // Only a failed or short word read ends the loop, since I/O read failures fall back to
            // ERR_VAL.
            while (_runFlg)
            {
                if (!GetIoData())
                {
                    Status = NetworkStatusData.RUN_STATUS_TYPE.Err;
                    return;
                }

                if (!GetWordData(_inputWordValue, _outputWordValue))
                {
                    Status = NetworkStatusData.RUN_STATUS_TYPE.Err;
                    return;
                }

                GetOnOff(_inputIoValue, _outputIoValue);

                System.Threading.Thread.Sleep(300); // 300ms待機
            }
        }

        private bool GetWordData(string inputWordValue, string outputWordValue)
        {
            // Needs at least 8 space-separated tokens and ignores extras. If the output reply is
            // short, InputWord is already updated but OutputWord keeps its old values.
            var inputs1 = inputWordValue.Split(' ');
            if (inputs1.Length < InputWord.Length) return false;

            for(var i=0; i<InputWord.Length; i++)
            {
                InputWord[i] = inputs1[i];
            }
    
            var outputs1 = outputWordValue.Split(' ');
            if (outputs1.Length < OutputWord.Length) return false;

            for (var i = 0; i < OutputWord.Length; i++)
            {
                OutputWord[i] = outputs1[i];
            }

            return true;
        }

        public void Stop()
        {
            // The loop sees the cleared flag only at its next check, so one more pass may still
            // run after this returns.
            _runFlg = false;
            Status = NetworkStatusData.RUN_STATUS_TYPE.Stop;
        }

        private bool GetIoData()
        {
            var inputResult = _valrivel.L9_ParamDataOut(INPUT_IO_PRM1, true);
            if (inputResult.Result != CONNECT_RESULT.OK)
            {
                _inputIoValue = ERR_VAL;
            }
            else
            {
                _inputIoValue = inputResult.Value;
            }

            var outputResult = _valrivel.L9_ParamDataOut(OUTPUT_IO_PRM1, true);
            if (outputResult.Result != CONNECT_RESULT.OK)
            {
                _outputIoValue = ERR_VAL;
            }
            else
            {
                _outputIoValue = outputResult.Value;
            }

            var inputResultWord = _valrivel.L9_ParamDataOut(INPUT_PRM2, true);
            if (inputResultWord.Result != CONNECT_RESULT.OK)
            {
                return false;
            }

            _inputWordValue = inputResultWord.Value;

            var outputResultWord = _valrivel.L9_ParamDataOut(OUTPUT_PRM2, true);
            if (outputResultWord.Result != CONNECT_RESULT.OK)
            {
                return false;
            }

            _outputWordValue = outputResultWord.Value;

            // Both word replies must be at least 71 characters long, or the pass counts as an
            // error and the loop stops.
            if (_inputWordValue.Length < 71 || _outputWordValue.Length<71)
            {
                return false;
            }

            return true;
        }

        private void GetOnOff(string inputValue,string outputValue)
        {
            int bitFlag;

            // Characters 0–7 and 9–16 are two hex fields with one separator between them; a failed
            // parse leaves 0, so that field's bits read off.
            int.TryParse(inputValue.Substring(0, 8), NumberStyles.HexNumber, null, out int inputValue1);
            int.TryParse(inputValue.Substring(9, 8), NumberStyles.HexNumber, null, out int inputValue2);

            var ioIndex = 0;

            //入力
            for (int i = 0; i < 2; i++)
            {
                // Indices 0–1 come from bits 0–1 of the second field.
                bitFlag = (inputValue2 >> i) & 0x1;
                SetInputArray(bitFlag, ioIndex);
                ioIndex++;
            }

            var j = 16;
            for (int i = 0; i < 4; i++)
            {
                // Indices 2–5 come from bits 16–19 of the first field.
                bitFlag = (inputValue1 >> j) & 0x1;
                SetInputArray(bitFlag, ioIndex);
                ioIndex++;
                j++;
            }

            j = 0;
            for (int i = 0; i < 6; i++)
            {
                // Indices 6–11 come from bits 0–5 and index 12 from bit 8. For example, a first
                // field of 0x00030105 sets indices 2, 3, 6, 8 and 12.
                bitFlag = (inputValue1 >> j) & 0x1;
                SetInputArray(bitFlag, ioIndex);
                ioIndex++;
                j++;
            }

            j = 8;
            bitFlag = (inputValue1 >> j) & 0x1;
            SetInputArray(bitFlag, ioIndex);
            ioIndex++;

            //出力
            ioIndex = 0;
            // Only the second hex field of the output value is used; its bits 0–1 become
            // OutputSgnalOn 0–1.
            int.TryParse(outputValue.Substring(9, 8), NumberStyles.HexNumber, null, out int inputValue3);
            for (int i = 0; i < 2; i++)
            {
                bitFlag = (inputValue3 >> i) & 0x1;
                SetOutputArray(bitFlag, ioIndex);
                ioIndex++;
            }
        }

        private void SetOutputArray(int bitFlag, int ioIndex)
        {
            // The caller has already masked bitFlag to 0 or 1, so this copies one bit into one
            // bool.
            if (bitFlag == 0x0001)
            {
                OutputSgnalOn[ioIndex] = true;
            }
            else
            {
                OutputSgnalOn[ioIndex] = false;
            }
        }

        private void SetInputArray(int bitFlag, int ioIndex)
        {
            if (bitFlag == 0x0001)
            {
                InputSgnalOn[ioIndex] = true;
            }
            else
            {
                InputSgnalOn[ioIndex] = false;
            }
        }
    }
}
