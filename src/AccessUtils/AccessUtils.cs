using System.Data;
using log4net;

namespace AccessUtils
{
    public class AccessUtils
    {
        /// <summary>
        /// The library's log; the program that uses it configures log4net
        /// </summary>
        public static readonly ILog Log = LogManager.GetLogger(typeof(AccessUtils));

        /// <summary>
        /// Empty table with a column for each item of a user's information (see SetCompleteUserInfo)
        /// </summary>
        public static DataTable GenerateUserInformationTable()
        {
            DataTable table = new DataTable("UserInformation");
            table.Columns.Add("EnrollNumber", typeof(int));
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Password", typeof(int));
            table.Columns.Add("Enabled", typeof(bool));
            table.Columns.Add("Privilege", typeof(int));
            table.Columns.Add("RFIDCardnumber", typeof(string));
            table.Columns.Add("NumberOfFingers", typeof(int));
            table.Columns.Add("Templates", typeof(byte[]));
            table.Columns.Add("CardCustomID", typeof(int));
            table.Columns.Add("ScheduleGroup", typeof(int));
            table.Columns.Add("FaceTemplates", typeof(byte[]));
            return table;
        }
    }
}
