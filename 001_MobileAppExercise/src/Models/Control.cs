/*
 * SQLite table meant to hold one settings row, keyed by an auto-incremented ControlId. The draft
 * printer reads only the first row. It takes the printer MAC address, logo ZPL and PrintLogo flag,
 * the company name, address and phone for the header, TruckCode for the Route column, and Comments
 * for the footer. When the table is empty, printing stops and the user is asked to set a truck
 * code.
 */
using SQLite;

namespace MobileAppExercise.Models
{
    /// <summary>
    /// The one settings row of the device: route and reference numbers and the company header from
    /// GET settings, and the local settings (printer, signature, logo, order view, activation).
    /// </summary>
    [Table("Control")]
    public class Control
    {
        [PrimaryKey, AutoIncrement]
        public int ControlId { get; set; }
        public string TruckCode { get; set; }
        public int TruckRteWhseId { get; set; }
        public int StartRef { get; set; }
        public int NextRef { get; set; }
        public int EndRef { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Phone { get; set; }
        public string Fax { get; set; }
        /// <summary>
        /// Printed at the foot of a draft, cut to 50 characters, only when the invoice style's
        /// showComments is on and the text is not empty.
        /// </summary>
        public string Comments { get; set; }
        public string CustCode { get; set; }
        public string Duns { get; set; }
        public string CommId { get; set; }
        public string companyEmail { get; set; }
        public string RptMailServer { get; set; }
        public string RptMailPort { get; set; }
        public string RptMailEmail { get; set; }
        public string RptMailPwd { get; set; }
        public string SortStyle { get; set; }
        public string OrderView { get; set; }
        public bool SignatureRequired { get; set; }
        /// <summary>
        /// When true, the draft printer switches the printer to ZPL and sends logoZPL before the
        /// text.
        /// </summary>
        public bool PrintLogo { get; set; }
        /// <summary>
        /// A null or empty value stops the draft printer with a "not connected to a printer" alert.
        /// </summary>
        public string MacAddress { get; set; }
        /// <summary>
        /// Sent with ^XZ appended, while the printer is in ZPL mode with a 350-dot label length.
        /// </summary>
        public string logoZPL { get; set; }
        public string ServerName { get; set; }
        public string DbName { get; set; }
        public string activationCode { get; set; }
        public string partnerType { get; set; }
        public string appVersion { get; set; }
        public string LastSyncTime { get; set; }
        public string LastSyncOperation { get; set; }
        public string Test { get; set; }
        public string ShipAllFlag { get; set; }
    }
}
