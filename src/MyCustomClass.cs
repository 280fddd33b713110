/*
 * Holds the UI text of one language, filled by SetLanguage: settings captions, three chime names,
 * four session texts (presentation, discussion, time up, excess time), 13 menu headers, the
 * first-run instructions and the ready text.
 */
using System.Windows;

namespace DalvoLio
{
    //多言語対応アプリケーションなので，読みに関与する部分はクラスに戯画．
    public class MyCustomClass
    {
        public string PTime { get; set; }
        public string Minute { get; set; }
        public string Second { get; set; }
        public string DTime { get; set; }
        public string LblString { get; set; }
        public string BOnOff { get; set; }
        public string ExTime { get; set; }
        public string EnaBel { get; set; }
        public string CntDown { get; set; }
        public string[] Bell = new string[3];
        public string[] Lbl = new string[4];
        public string[] Menu = new string[13];
        public string InitMsg { set; get; }
        public string Ready { get; set; }
    }
}
