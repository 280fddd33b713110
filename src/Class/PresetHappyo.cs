/*
 * Stores three time values in a Unicode text file and reads them back. Save writes a version
 * header and one key=value line per value. Load scans every line for the three keys and parses
 * each value as a number. It sets the properties only when all three keys were found, and
 * otherwise shows a message box and returns false.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;

namespace DalvoLio
{
    public class PresetHappyo
    {
        public string File { get; set; }

        public string Extn
        {
            get { return ".dft"; }
        }

        public double Bell1 { get; set; }
        public double Bell2 { get; set; }
        public double Bell3 { get; set; }

        public void Save()
        {
            // The file is opened outside the try, so a failure to create it reaches the caller,
            // while exceptions during writing are swallowed.
            using (StreamWriter stwSequence = new StreamWriter(File, false, Encoding.Unicode))
            {
                try
                {
                    //Savees dataset to a text file
                    stwSequence.WriteLine("#Dataset for " + DalvoLio.Properties.Resources.Version); //最初にバージョン表示し、データ仕様とする
                    // These key names must match the pattern Load searches for, or the file will
                    // not load back.
                    stwSequence.WriteLine("BelTime=" + Bell1.ToString());
                    stwSequence.WriteLine("PrTime=" + Bell2.ToString());
                    stwSequence.WriteLine("QATime=" + Bell3.ToString());
                    return;
                }

                //Application internal exception
                catch (Exception)
                {
                    return;
                }
                finally
                {
                    stwSequence.Close();
                }
            }
        }

        public bool Load()
        {
            bool ret = false;
            string tLine;
            // The pattern is anchored to the whole line and matched case-insensitively, so the
            // header line and any other text are skipped.
            string pt = "^(BelTime|PrTime|QATime)=(.+)$";
            double tb = 0.0, tp = 0.0, tq = 0.0;

            using (StreamReader strSequence = new StreamReader(File, Encoding.Unicode))
            {
                try
                {
                    // Bit mask of keys seen, using 1, 2 and 4. With only BelTime and PrTime
                    // present, chk is 3, which is below 7, so loading fails.
                    int chk = 0;
                    while (strSequence.Peek() >= 0)
                    {
                        tLine = strSequence.ReadLine();

                        var match = Regex.Matches(tLine, pt, RegexOptions.IgnoreCase);
                        foreach (Match m in match)
                        {
                            var group = m.Groups;
                            switch (group[1].Value.ToLowerInvariant())
                            {
                                case "beltime":
                                    tb = Convert.ToDouble(group[2].Value.Trim()); chk |= 1; break;
                                case "prtime":
                                    tp = Convert.ToDouble(group[2].Value.Trim()); chk |= 2; break;
                                case "qatime":
                                    tq = Convert.ToDouble(group[2].Value.Trim()); chk |= 4; break;
                            }
                        }
                        //基本のヘッダ箇所はスキップ
                    }

                    if (chk < 7) throw new Exception("lack_of_item"); //disable to be provided partly
                    // The three values are assigned only after the check, so a failed load leaves
                    // the previous values in place.
                    Bell1 = tb; Bell2 = tp; Bell3 = tq;
                    ret = true;
                }
                catch (Exception e)
                {
                    if (e.Message == "lack_of_item")
                        MessageBox.Show("当該発表会は設定値欠落のため無効です.", "Lack of item", MessageBoxButton.OK, MessageBoxImage.Warning);
                    else
                        MessageBox.Show(e.Message, "Time's format-error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                finally
                {
                    strSequence.Close();
                }
            }

            return ret;
        }

    }



}
