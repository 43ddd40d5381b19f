/*
 * Loads a text NC program file into PrgDic, keyed by program number, and writes programs taken
 * from a Program back to text. OpenFileTxt reads line by line: a line containing an O or a colon
 * closes the program being collected, and CheckPrgNo extracts the number of the next one.
 * Following lines are joined to that program without line breaks. SaveFile puts line breaks back
 * after the last colon and after each semicolon.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using VisualProgramControl;

namespace AX_Tools.FileInfos
{
	public class NCProgram
	{
		// コロン
		private readonly string Colon = ":";

		// セミコロン
		private readonly string SemiColon = ";";

		// 前置記号
		private readonly string PrePrgNo = "O";

		// プログラム番号とプログラムを格納する
		public Dictionary<int, string> PrgDic = new Dictionary<int, string>();

		public bool OpenFileTxt(string fullPath, System.Text.Encoding encoding)
		{
			//ファイル内の1行(プログラムに含まれる文字列含む)を全て格納
			string wkLoadNcCode = string.Empty;

			//プログラムNoでプログラムを1行毎に保存していく
			//wkLoadPrgNoと同じ行に存在するため、プログラム確定時にsetする必要がある
			// 但し、プログラム番号が入る場所は1行目と限らないので、一度格納する
			string wkLoadNcCodeByPrgNo = string.Empty;

			// -1 means no program number is open; a plain line read in that state fails the whole
			// load.
			int loadPrgNo = -1;

			try
			{
				using (StreamReader sr = new StreamReader(fullPath, encoding))
				{
					while (sr.Peek() != -1)
					{
						// 1行分の文字列
						wkLoadNcCode = sr.ReadLine();

						// Empty lines are dropped and never reach the program text.
						if (wkLoadNcCode.Length == 0)
						{
							continue;
						}

						// index番号取得
						int wkCmtIndex = wkLoadNcCode.IndexOf(Colon);

						int wkPrgNoIndex = wkLoadNcCode.IndexOf(this.PrePrgNo);

						// An O anywhere in the line, not only at its start, starts a new block. A
						// colon-only line leaves loadPrgNo at -1, so its text is carried into the
						// next numbered program and a plain line after it fails the load.
						if ((wkCmtIndex != -1) || (wkPrgNoIndex != -1))
						{
							// ':'かつ'O'の文字列を検索して取得

							if (loadPrgNo != -1)
							{
								// プログラムNoがStoreされている場合
								// 格納していたプログラムを確定する
								SetPrgData(loadPrgNo, wkLoadNcCodeByPrgNo);

								// プログラム番号とプログラムを格納するため、初期化
								wkLoadNcCodeByPrgNo = string.Empty;

								// プログラム番号のみ格納した行かどうか判別する
								loadPrgNo = -1;
							}

							// A number that cannot be extracted fails the whole load; programs
							// already stored in PrgDic stay there.
							if ((wkPrgNoIndex != -1) && !CheckPrgNo(wkLoadNcCode, wkCmtIndex, ref wkPrgNoIndex, ref loadPrgNo))
							{
								// 取り込み中に現れた奇妙なコロンを除外し、プログラム番号となるものを抽出したのち、数字文字かどうか
								// プログラム番号となるインデックスが1つ以上ない場合は確定する
								// 前の行にコロンがあるため除外した
								return false;
							}
						}
						else
						{
							if (loadPrgNo == -1)
							{
								return false;
							}
						}
						//格納してた1行分文字列を保存した行に追加していく
						wkLoadNcCodeByPrgNo += wkLoadNcCode;
					}

					//最終行まで読み込んだ場合はプログラムを保存
					if (loadPrgNo != -1)
					{
						// The last program has no following O or colon line to close it, so it is
						// stored here.
						SetPrgData(loadPrgNo, wkLoadNcCodeByPrgNo);
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				return false;
			}

		}

		/// <summary>
		/// Returns true with the number in iPrgNum when the text after the first O is only digits
		/// followed by one semicolon: "O123;" gives 123, while "O12;X" or "O A1;" return false.
		/// With no digits after the O and the colon coming first, it returns false.
		/// </summary>
		private bool CheckPrgNo(string line, int cmtIndex, ref int prgNoIndex, ref int iPrgNum)
		{
			bool isCheckCmtIndex = false;
			string str1 = line.Substring(prgNoIndex + 1);
			string wkPrgNo = Regex.Replace(str1, "[^0-9]", string.Empty);

			if (string.Empty == wkPrgNo)
			{
				if (prgNoIndex < cmtIndex)
				{
					string str2 = line.Substring(cmtIndex + 1);

					//ファイル取り込みの時は1つ目のコロンを無視して文字列を出力する必要があるので
					//プログラムNoの存在確認を後ろの行から再取得する
					prgNoIndex = str2.IndexOf(PrePrgNo);
					cmtIndex = str2.IndexOf(Colon);
					// True only when the colon is the line's last character, e.g. "O:"; the method
					// then returns true without setting iPrgNum.
					isCheckCmtIndex = (str2 == string.Empty);

					if ((prgNoIndex != -1) && (cmtIndex == -1))
					{
						string str3 = str2.Substring(prgNoIndex + 1);
						wkPrgNo = Regex.Replace(str1, "[^0-9]", string.Empty);
						str1 = str3;
					}
				}
				else
				{
					//Colonが先にあるので無視する
					prgNoIndex = -1;
				}
			}

			if (isCheckCmtIndex)
			{
				//数字が空文字でコロンより後ろに文字列がない場合はTrueを返す
				return true;
			}

			// Digits gathered from anywhere after the O count only if exactly one semicolon
			// follows them.
			if ((wkPrgNo != string.Empty) && (str1.Substring(wkPrgNo.Length) != SemiColon))
			{
				//プログラムNoの後にSemiColonがない場合は数字扱いを無効化する
				wkPrgNo = string.Empty;
			}

			if (wkPrgNo == string.Empty)
			{
				return false;
			}

			int.TryParse(wkPrgNo, out iPrgNum);

			return true;
		}

		/// <summary>
		/// A repeated program number replaces the earlier text.
		/// </summary>
		private void SetPrgData(int no, string ncCode)
		{
			if (this.PrgDic.ContainsKey(no))
			{
				this.PrgDic[no] = ncCode;
			}
			else
			{
				this.PrgDic.Add(no, ncCode);
			}
		}

		/// <summary>
		/// Shows a warning box owned by the main window with the localized message and the
		/// localized application name.
		/// </summary>
		private void ShowMessage(string msg)
		{
			System.Windows.MessageBox.Show(Application.Current.MainWindow, App.Resource.getLanguage(msg), App.Resource.getLanguage("RES_ID_APPNAME"), MessageBoxButton.OK, MessageBoxImage.Warning);
		}

		/// <summary>
		/// Programs are written in ascending number order; exceptions are rethrown to the caller,
		/// unlike OpenFileTxt, which returns false.
		/// </summary>
		public void SaveFile(string fullPath, System.Text.Encoding encoding, Program program)
		{
			try
			{
				var prgDic = program.GetPrgDic();

				using (var sw = new StreamWriter(fullPath, false, encoding))
				{
					// プログラムディクショナリを連番に出力するために、ソート
					foreach (var prg in prgDic.OrderBy(c => c.Key))
					{
						//ファイルに出力する際はコロンの後ろを全件変換対象にする
						int cmtIndex = prg.Value.LastIndexOf(":");
						string colom = prg.Value.Substring(0, cmtIndex + 1);
						string subString = prg.Value.Substring(cmtIndex + 1);
						subString = subString.Replace(SemiColon, SemiColon + "\r\n");
						string result = colom + "\r\n" + subString;
						sw.Write(result);
						sw.WriteLine();
					}
				}
			}
			catch (Exception ex)
			{
				throw;
			}
		}
	}
}
