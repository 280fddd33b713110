/*
 * A plain holder of public strings and fixed-size string arrays, with no behavior of its own.
 */
namespace DalvoLio
{
    public class MyCustomClass
    {
        public string InitMsg { get; set; }
        /// <summary>
        /// The arrays hold 3, 4 and 13 elements, and each element is null until it is assigned.
        /// </summary>
        public string[] Bell = new string[3];
        public string[] Lbl = new string[4];
        public string PTime { get; set; }
        public string DTime { get; set; }
        public string Minute { get; set; }
        public string Second { get; set; }
        public string Ready { get; set; }
        public string CntDown { get; set; }
        public string LblString { get; set; }
        public string BOnOff { get; set; }
        public string ExTime { get; set; }
        public string EnaBel { get; set; }

        public string[] Menu = new string[13];
    }

}
