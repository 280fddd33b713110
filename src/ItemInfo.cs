/*
 * Describes one row of the timer list: the full path, the file name without extension for display,
 * and a modification-date string supplied by the caller.
 */
namespace DalvoLio
{
    public class ItemInfo
    {
        public string lstFileName { get; set; }
        public string lstFileDate { get; set; }
        public string lstFullName { get; set; }

        //-リスト表示順と対応しているので変更不可
        public ItemInfo(string cmnFullName, string cmnFileDate)
        {
            this.lstFileName = System.IO.Path.GetFileNameWithoutExtension(cmnFullName);
            this.lstFileDate = cmnFileDate;
            this.lstFullName = cmnFullName;
        }
    }
}
