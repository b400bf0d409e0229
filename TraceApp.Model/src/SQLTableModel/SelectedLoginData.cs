/*
 * Stores the region, licence and installer picked at login, linked through foreign keys. The
 * extension library's WithChildren calls load and save the three linked rows together with this
 * one.
 */
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;
using TraceApp.Model.Attributes;

namespace TraceApp.Model.SQLTableModel
{
    [ShouldCreateOnInstall]
    public class SelectedLoginData
    {
        /// <summary>
        /// SQLite assigns the id on insert.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        // Prevent the app from sending invalid login put data
        public bool IsValid { get; set; } = true;

        /// <summary>
        /// The cascade reads and writes the Region through RegionId, and the same pattern repeats
        /// for Licence and Installer below.
        /// </summary>
        [OneToOne(CascadeOperations = CascadeOperation.All)]
        public Region Region { get; set; }

        [ForeignKey(typeof(Region))]
        public int RegionId { get; set; }

        [OneToOne(CascadeOperations = CascadeOperation.All)]
        public Licence Licence { get; set; }

        [ForeignKey(typeof(Licence))]
        public int LicenceId { get; set; }

        [OneToOne(CascadeOperations = CascadeOperation.All)]
        public Installer Installer { get; set; }

        [ForeignKey(typeof(Installer))]
        public int InstallerId { get; set; }
    }
}
