/*
 * Assembles bytes from a serial link into one ASCII line terminated by CR+LF. AddReceiveData
 * appends bytes to a private buffer until an LF arrives. If a CR comes just before the LF, it
 * returns SUCCESS and stores the text without the CR in _responseData; otherwise it returns
 * TERMINATION_ERR. With no LF the result stays INCOMPLETE, so callers keep feeding bytes.
 * getUnfinishedResponseData shows what has been buffered so far.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Ports;
namespace ValrivelCommLibrary
{
    public class ResponseDataFrame
    {
        public string _responseData;
        public CONNECT_RESULT _analyzesResult;
        /// <summary>
        /// Holds the bytes of the line being built, including the CR. The LF itself is never
        /// stored.
        /// </summary>
        private List<byte> _responseDataSerialize = new List<byte>();

        public ResponseDataFrame()
        {
            _responseData = "";
        }

        /// <summary>
        /// 受信データの解析結果を取得する
        /// </summary>
        /// <param name="data"></param>
        /// <returns>SUCCESS:正常終了 TERM_ERR:データ終端にCRが無い INCOMPLETE:まだ受信が終わっていない</returns>
        public CONNECT_RESULT AddReceiveData(byte[] data)
        {
            // Reset on every call, so the return value reflects only this chunk of bytes.
            _analyzesResult = CONNECT_RESULT.INCOMPLETE;

            for (int i = 0; i < data.Length; i++)
            {
                //最初に規定の電文終端になっているかどうかをチェックする
                if (data[i] == 0x0a)
                {//LFの場合
                    // An LF with nothing buffered is skipped, so a leading LF does not end an
                    // empty line.
                    if (_responseDataSerialize.Count < 1)
                    {
                        continue;
                    }

                    //電文終端はCR+LFなので、チェックする
                    if (_responseDataSerialize.Last() == 0x0d)
                    { 
                        _analyzesResult = CONNECT_RESULT.SUCCESS;
                        // Example: bytes 31 32 0D 0A leave 31 32 0D in the buffer, and Count - 1
                        // drops the CR to give "12". Because of the break, bytes after the LF in
                        // the same array are not kept.
                        _responseData = ASCIIEncoding.ASCII.GetString(_responseDataSerialize.ToArray(), 0, _responseDataSerialize.Count - 1);
                        _responseDataSerialize.Clear();
                        break;
                    }
                    else
                    {
                        // The buffered bytes are kept and the LF is not added.
                        _analyzesResult = CONNECT_RESULT.TERMINATION_ERR;
                        break;
                    }
                }
                _responseDataSerialize.Add(data[i]);
            }

            return _analyzesResult;
        }

        public string getResponseData()
        {        
            return _responseData;
        }

        public string getUnfinishedResponseData()
        {
            if(_responseDataSerialize == null)
            {
                return "";
            }
            if (_responseDataSerialize.Count == 0)
            {
                //未完データ無しの場合はからを返す
                return "";
            }
            // Any trailing CR is included, since no byte is trimmed here.
            return ASCIIEncoding.ASCII.GetString(_responseDataSerialize.ToArray(), 0, _responseDataSerialize.Count);
        }
    }
}
