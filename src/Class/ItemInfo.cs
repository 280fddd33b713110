/*
 * Pairs a file path with an update-time string for display in a list. The path is stored as given,
 * and the file name without its extension is derived from it on each read. ToString returns the
 * full path.
 */
namespace DalvoLio
{
    public class ItemInfo
    {
        private string _fullname = string.Empty;
        private string _lastupdate = string.Empty;

        public ItemInfo()
        {
            this.lstFullName = string.Empty;
            this.lstFileDate = string.Empty;
        }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="fpath">ファイルパス</param>
        /// <param name="fdate">更新日時</param>
        public ItemInfo(string fpath, string fdate)
        {
            this.lstFullName = fpath;
            this.lstFileDate = fdate;
        }

        public string lstFullName
        {
            get { return this._fullname; }
            set { this._fullname = value; }
        }

        public string lstFileName
        {
            // For a path ending in show.dft this yields show, and no file access takes place.
            get { return System.IO.Path.GetFileNameWithoutExtension(this._fullname); }
        }

        public string lstFileDate
        {
            get { return this._lastupdate; }
            set { this._lastupdate = value; }
        }

        // ボックスに表示される文字列を設定
        public override string ToString()
        {
            return this._fullname;
        }
    }

}
