namespace MobileAppExercise.Models
{
    /// <summary>
    /// One line of a dock delivery file (CSV: ITEM,QTY,UM,CW,NW,WD,BW,PRICE,PUM,PACK).
    /// </summary>
    public class FtpFile
    {
        public string ITEM { get; set; }
        public int QTY { get; set; }
        public string UM { get; set; }
        public string CW { get; set; }
        public string NW { get; set; }
        public double WD { get; set; }
        public string BW { get; set; }
        public double PRICE { get; set; }
        public string PUM { get; set; }
        public int PACK { get; set; }
    }
}
