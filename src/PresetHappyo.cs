	/*
	 * Stores one preset's three chime times, in minutes, in the file named by File as UTF-16 lines
	 * written with the invariant culture. Callers set File first, then call Save or Load. Load
	 * parses each line, then warns about and deletes a file whose times are out of order or too
	 * long or whose keys repeat, returning true only when none of these checks fails.
	 */
	using System;
	using System.Globalization;
	using System.IO;
	using System.Text;
	using System.Text.RegularExpressions;
	using System.Windows;

namespace DalvoLio {
	//発表会の発表時間を準備するクラス
	public class PresetHappyo {
		public string File { get; set; }
		/// <summary>
		/// Extension of preset files; MainWindow lists and checks presets with it.
		/// </summary>
		public string Extn => ".bj";
		public double Bell1 { get; set; }
		public double Bell2 { get; set; }
		public double Bell3 { get; set; }

		public void Save() {
			using (StreamWriter sw = new StreamWriter( File, false, Encoding.Unicode)) {
				try {
					sw.WriteLine( "BELL1:分=" + Bell1.ToString(CultureInfo.InvariantCulture));
					sw.WriteLine( "BELL2:分=" + Bell2.ToString(CultureInfo.InvariantCulture));
					sw.WriteLine( "BELL3:分=" + Bell3.ToString(CultureInfo.InvariantCulture));
				} catch( Exception oe )	{
					MessageBox.Show( oe.Message, "Writing error on PresetHappyo", MessageBoxButton.OK, MessageBoxImage.Warning );
					return;
				}
			}
		}

		public bool Load() {
			string rline;
			// The value must start with a digit, so a negative value does not match and leaves
			// that Bell at its previous value.
			string ptn = @"^(BELL1|BELL2|BELL3)[^=]*=(\d+[\.]?\d*)";
			int ieq = 0;
			try {
				using (StreamReader sr = new StreamReader(File, Encoding.Unicode)) {
					bool flgB1 = false;
					bool flgB2 = false;
					bool flgB3 = false;
					while (sr.Peek() >= 0) {
						rline = sr.ReadLine();
						MatchCollection mt = Regex.Matches( rline, ptn );
						foreach (Match mch in mt) {
							GroupCollection gc = mch.Groups;
							switch (gc[1].Value) {
								case "BELL1":
									// ieq counts repeats of a key; any repeat makes the file
									// invalid.
									if (flgB1)  ieq++;
									Bell1 = Convert.ToDouble(gc[2].Value, CultureInfo.InvariantCulture); flgB1=true;
									break;
								case "BELL2":
									if (flgB2)  ieq++;
									Bell2 = Convert.ToDouble(gc[2].Value, CultureInfo.InvariantCulture); flgB2=true;
									break;
								case "BELL3":
									if (flgB3)  ieq++;
									Bell3 = Convert.ToDouble(gc[2].Value, CultureInfo.InvariantCulture); flgB3=true;
									break;
							}
						}
					}
					// $BeltFile.tkr形式不一致のため表示し削除する
					string msg = Path.GetFileNameWithoutExtension(File) + "は不正な設定値を使用しているため無効なファイルです.";
					string cap = "形式不一致";
					// Example: Bell1 10, Bell2 12, Bell3 5 passes; Bell1 12 with Bell2 12 fails
					// here, as does a Bell2 + Bell3 of 1440 or more.
					if (Bell1 >= Bell2) { 
						msg = Path.GetFileNameWithoutExtension(File) + "は予告時間と質疑応答時間の時間設定が不正であるため無効なファイルです.";
						cap = "不正時間設定";
					} else if (Bell2 + Bell3 >= 1440) {
						msg = Path.GetFileNameWithoutExtension(File) + "は設定時間が長すぎるため無効なファイルです．" + Environment.NewLine + "発表と質疑応答に合わせて24時間以内に設定してください.";
						cap = "不正時間設定";
					} else if (ieq <= 0) {
						return true;
					}
					MessageBox.Show( msg, cap, MessageBoxButton.OK, MessageBoxImage.Warning );
					// Closes the reader so the file is no longer held open when deleted.
					sr.Close();
					System.IO.File.Delete(File);
				}
			} catch( Exception oe) {
				MessageBox.Show( oe.Message, "Reading error on PresetHappyo", MessageBoxButton.OK, MessageBoxImage.Warning );
			}
			// Reached after a read error or an invalid file.
			return false;  // 読み込んだデータは不良・・・
		}
	}
}
