using System.Collections.Generic;
using TraceApp.Model.SQLTableModel;

namespace TraceApp.Model.Models
{
    using Region = TraceApp.Model.SQLTableModel.Region;

    /// <summary>
    /// Reply of login-related-data: every region, licence and installer the signed-in user may pick.
    /// A licence points to its region through region_id, an installer to its licence through
    /// licence_id.
    /// </summary>
    public class LoginData
    {
        public List<SQLTableModel.Region> regions { get; set; }

        public List<Licence> licences { get; set; }

        public List<Installer> installers { get; set; }
    }
}
