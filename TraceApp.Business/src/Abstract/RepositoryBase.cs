using PCLStorage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using TraceApp.DAL;
using TraceApp.Model;
using TraceApp.Model.SQLTableModel;

namespace TraceApp.Business.Abstract
{
    /// <summary>
    /// Abstract class for repositories.
    /// </summary>
    public abstract class RepositoryBase : ServiceBase
    {
        /// <summary>
        /// The SQLite service
        /// </summary>
        protected readonly ISQLiteService _sqliteService;

        /// <summary>
        /// SQLite Service accessor
        /// </summary>
        /// <value>
        ///   The SQLite service.
        /// </value>
        protected ISQLiteService SQLiteService => _sqliteService;

        /// <summary>
        /// Initializes a new instance of the <see cref="RepositoryBase"/> class.
        /// </summary>
        /// <param name="loginService">The login service.</param>
        /// <param name="loggerService">The logger service.</param>
        /// <param name="networkService">The network service.</param>
        /// <param name="sqliteService">The SQLite service.</param>
        /// <exception cref="ArgumentNullException">
        /// sqliteService
        /// </exception>
        public RepositoryBase(ILoginService loginService, ILoggerService loggerService, INetworkService networkService, ISQLiteService sqliteService) :
            base(loginService, loggerService, networkService)
        {
            // Every repository needs a database service, so a missing one fails here at
            // construction rather than at the first query.
            _sqliteService = sqliteService ?? throw new ArgumentNullException(nameof(sqliteService));
        }

        /// <summary>
        /// Updates the scan last update.
        /// </summary>
        /// <param name="newDate">The new date.</param>
        /// <param name="scanId">The scan identifier.</param>
        /// <returns></returns>
        protected async Task UpdateScanLastUpdate(DateTime newDate, string scanId)
        {
            // Sets LastUpdate on every Scan row whose ScanId matches. No matching row means
            // nothing is changed and no error is raised.
            await SQLiteService.UpdateFieldAsync<Scan, DateTime>(x => x.LastUpdate, newDate, x => x.ScanId == scanId, null);
        }

        /// <summary>
        /// Products the list sub query filter.
        /// </summary>
        /// <param name="offset">The offset.</param>
        /// <param name="limit">The limit.</param>
        /// <returns></returns>
        protected string ProductListSubQueryFilter(int offset, int limit)
        {
            // Builds a query that returns only scan ids, one row per scan, for scans that have
            // linked data. Newest LastUpdate comes first, and the result is cut to one page.
            var sb = new StringBuilder();
            // The left joins keep scans that have no row in a given table. GROUP BY folds the rows
            // the joins multiply back to one per scan, and HAVING drops scans where every counted
            // join is empty.
            sb.Append(SQL.Select).Append(SQL.GetSQLColumnName<Scan>(x => x.ScanId))
                .Append(SQL.From).Append(nameof(Scan))
                .Append(SQL.LeftJoin).Append(nameof(GenericData)).Append(SQL.On)
                .AppendFormat("{0} = {1}", SQL.GetSQLColumnName<GenericData>(x => x.ScanId), SQL.GetSQLColumnName<Scan>(x => x.ScanId))
                .Append(SQL.LeftJoin).Append(nameof(LinkedProduct)).Append(SQL.On)
                .AppendFormat("{0} = {1}", SQL.GetSQLColumnName<LinkedProduct>(x => x.ScanId), SQL.GetSQLColumnName<Scan>(x => x.ScanId))
                .Append(SQL.LeftJoin).Append(nameof(VirtualQR)).Append(SQL.On)
                .AppendFormat("{0} = {1}", SQL.GetSQLColumnName<VirtualQR>(x => x.ScanId), SQL.GetSQLColumnName<Scan>(x => x.ScanId))
                .Append(SQL.LeftJoin).Append(nameof(Connection)).Append(SQL.On)
                .AppendFormat("{0} = {1}", SQL.GetSQLColumnName<Connection>(x => x.ScanId), SQL.GetSQLColumnName<Scan>(x => x.ScanId))
                .Append(SQL.LeftJoin).Append(nameof(Picture)).Append(SQL.On)
                .AppendFormat("{0} = {1}", SQL.GetSQLColumnName<Picture>(x => x.ScanId), SQL.GetSQLColumnName<Scan>(x => x.ScanId))
                .Append(SQL.LeftJoin).Append(nameof(Geolocation)).Append(SQL.On)
                .AppendFormat("{0} = {1}", SQL.GetSQLColumnName<Geolocation>(x => x.ScanId), SQL.GetSQLColumnName<Scan>(x => x.ScanId))
                .Append(SQL.LeftJoin).Append(nameof(Traceability)).Append(SQL.On)
                .AppendFormat("{0} = {1}", SQL.GetSQLColumnName<Traceability>(x => x.ScanId), SQL.GetSQLColumnName<Scan>(x => x.ScanId))
                .Append(SQL.GroupBy).Append(SQL.GetSQLColumnName<Scan>(x => x.ScanId))
                .Append(SQL.Having).Append("(" + SQL.Count + "(" + SQL.GetSQLColumnName<GenericData>(x => x.ScanId) + " > 0) " + SQL.Or + " " +
                                               SQL.Count + "(" + SQL.GetSQLColumnName<LinkedProduct>(x => x.ScanId) + " > 0) " + SQL.Or + " " +
                                               SQL.Count + "(" + SQL.GetSQLColumnName<Connection>(x => x.ScanId) + " > 0) " + SQL.Or + " " +
                                               SQL.Count + "(" + SQL.GetSQLColumnName<VirtualQR>(x => x.ScanId) + " > 0) " + SQL.Or + " " +
                                               SQL.Count + "(" + SQL.GetSQLColumnName<VirtualQR>(x => x.ScanId) + " > 0))")
                .Append(SQL.Order).Append(SQL.GetSQLColumnName<Scan>(x => x.LastUpdate)).Append(SQL.Desc)
                .Append(SQL.Limit).Append("{0}")
                .Append(SQL.Offset).Append("{1}");
            // "{0}" takes the limit and "{1}" takes the offset, which is the reverse of the
            // parameter order. For example, offset 20 and limit 10 give LIMIT 10 OFFSET 20. The
            // whole built text goes through string.Format, so any other brace in it would throw a
            // FormatException.
            return string.Format(sb.ToString(), limit, offset);
        }

        /// <summary>
        /// Gets the picture folder.
        /// </summary>
        /// <returns></returns>
        protected async Task<IFolder> GetPictureFolder()
        {
            // OpenIfExists makes the call idempotent: the first call creates "Pictures" under
            // local storage and later calls reuse it.
            var solarFilm = await FileSystem.Current.LocalStorage.CreateFolderAsync("Pictures", CreationCollisionOption.OpenIfExists);
            return solarFilm;
        }

        /// <summary>
        /// Gets the picture file.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <returns></returns>
        protected async Task<IFile> GetPictureFile(string filename)
        {
            // Returns null instead of throwing when the file is absent, so callers must null-check
            // the result.
            var folder = await GetPictureFolder();
            if (await folder.CheckExistsAsync(filename) == ExistenceCheckResult.FileExists)
            {
                var file = await folder.GetFileAsync(filename);
                return file;
            }
            else
                return null;
        }

        /// <summary>
        /// Existence check without opening the file. It gives false for a missing file, and also
        /// when the name is taken by a folder.
        /// </summary>
        protected async Task<bool> IsPictureFileExist(string filename)
        {
            var folder = await GetPictureFolder();
            var result = await folder.CheckExistsAsync(filename) == ExistenceCheckResult.FileExists;
            return result;            
        }

        /// <summary>
        /// Gets the picture file.
        /// </summary>
        /// <param name="scanId">The scan identifier.</param>
        /// <param name="stepId">The step identifier.</param>
        /// <returns></returns>
        public async Task<IFile> GetPictureFile(string scanId, int stepId)
        {
            // For example, scan "A1" and step 3 give "A1_picture_3.jpg". Renaming this pattern
            // orphans pictures already saved under the old names.
            var filename = string.Format("{0}_picture_{1}.jpg", scanId, stepId);

            var file = await GetPictureFile(filename);
            return file;
        }

        /// <summary>
        /// Gets the tool picture file.
        /// </summary>
        /// <param name="scanId">The scan identifier.</param>
        /// <param name="datetime">The datetime.</param>
        /// <returns></returns>
        public async Task<IFile> GetToolPictureFile(string scanId, DateTime datetime)
        {
            // The timestamp has second resolution, so two tool pictures for the same scan taken
            // within one second share a filename.
            var filename = string.Format("{0}_{1}_tool.jpg", scanId, datetime.ToString("yyyyMMddTHHmmss"));

            // The string overload is chosen because filename is a string. It looks up the same
            // "Pictures" folder as every other picture kind.
            var file = await GetToolPictureFile(filename);
            return file;
        }

        /// <summary>
        /// Gets the tool picture file.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <returns></returns>
        public async Task<IFile> GetToolPictureFile(string filename)
        {
            var file = await GetPictureFile(filename);
            return file;
        }

        /// <summary>
        /// Gets the product picture file.
        /// </summary>
        /// <param name="scanId">The scan identifier.</param>
        /// <returns></returns>
        public async Task<IFile> GetProductPictureFile(string scanId)
        {
            // There is one product picture per scan, with no step or time part in the name.
            var filename = string.Format("{0}_assets.jpg", scanId);

            var file = await GetPictureFile(filename);
            return file;
        }

        /// <summary>
        /// Returns string.Empty instead of null when the file is absent, so callers test for an
        /// empty string.
        /// </summary>
        public async Task<string> GetProductPictureFilenameIfExist(string scanId)
        {
            var filename = string.Format("{0}_assets.jpg", scanId);
            var isExist = await IsPictureFileExist(filename);
            return isExist ? filename : string.Empty;
        }

        /// <summary>
        /// Reads the folder again instead of calling GetPictureFolder, with the same OpenIfExists
        /// behaviour. An empty or new folder yields an empty list.
        /// </summary>
        public async Task<IEnumerable<IFile>> GetALLProductPictureFile()
        {
            var folder = await FileSystem.Current.LocalStorage.CreateFolderAsync("Pictures", CreationCollisionOption.OpenIfExists);
            var files = await folder.GetFilesAsync();
            List<IFile> imgFiles = new List<IFile>();
            foreach (var file in files)
            {
                // Matches the "_assets.jpg" suffix written by the product picture name. The match
                // is case-sensitive, and any other file ending in "assets.jpg" is picked up as
                // well.
                if (file.Name.EndsWith("assets.jpg"))
                {
                    imgFiles.Add(file);
                }
            }
            return imgFiles;
        }

        /// <summary>
        /// Gets the notification picture file.
        /// </summary>
        /// <param name="scanId">The scan identifier.</param>
        /// <returns></returns>
        public async Task<IFile> GetNotificationPictureFile(string scanId)
        {
            // There is one notification picture per scan.
            var filename = string.Format("{0}_notification.jpg", scanId);

            var file = await GetPictureFile(filename);
            return file;
        }

        /// <summary>
        /// Gets the picture ref file.
        /// </summary>
        /// <param name="listId">The list identifier.</param>
        /// <param name="stepId">The step identifier.</param>
        /// <returns></returns>
        public async Task<IFile> GetPictureRefFile(int listId, int stepId)
        {
            // Reference pictures are keyed by list and step id, not by scan. For example, list 5
            // and step 2 give "qa_5_2.jpg".
            var filename = string.Format("qa_{0}_{1}.jpg", listId, stepId);

            var file = await GetPictureFile(filename);
            return file;
        }

        /// <summary>
        /// Gets the picture ref file.
        /// </summary>
        /// <param name="picName">The pic name.</param>
        /// <returns></returns>
        public async Task<IFile> GetPictureRefFile(string picName)
        {
            // The name is used as given, so it must include the extension.
            var file = await GetPictureFile(picName);
            return file;
        }
    }
}
