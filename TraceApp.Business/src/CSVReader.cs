/*
 * Parses delimited text into a jagged string array held in the instance, then answers lookups
 * against it. Parse must run first: it fills _csvArray, MaxRow and MaxColumn, and GetValueAsync
 * and FindValue only read that array. Each public method runs its work on the thread pool. Any
 * exception is logged through the logger and turned into false or an empty string, so callers
 * never see a throw.
 */
using System;
using System.Threading.Tasks;
using TraceApp.DAL;

namespace TraceApp.Business
{
    public class CSVReader : ICSVReader
    {
        #region Constructors

        public CSVReader(ILoggerService loggerService)
        {
            // A null logger is rejected here, so the catch blocks can call _loggerService without
            // a check.
            _loggerService = loggerService ?? throw new ArgumentNullException(nameof(loggerService));
        }

        #endregion Constructors
        #region Attibutes

        protected readonly ILoggerService _loggerService;

        /// <summary>
        /// Rows hold only as many cells as their line had, so rows can differ in length; it stays
        /// null until Parse succeeds.
        /// </summary>
        private string[][] _csvArray;

        #endregion Attibutes
        #region Properties

        public int MaxRow { get; private set; }
        public int MaxColumn { get; private set; }

        #endregion Properties

        #region Methods

        /// <inheritdoc/>
        public Task<bool> Parse(string content,
                                char separator)
        {
            // Null, empty or whitespace-only content returns false at once and leaves earlier
            // parse results in place.
            if (string.IsNullOrWhiteSpace(content)) return Task.FromResult(false);
            return Task.Run(() =>
            {
                try
                {
                    // Splitting on both '\r' and '\n' with RemoveEmptyEntries handles CRLF and LF
                    // input and drops blank lines. For example, "a;b\r\n\r\n1;2" gives two lines,
                    // so MaxRow is 2.
                    string[] lines = content.Split(new[]
                                                       {
                            '\r',
                            '\n'
                        }
                    , StringSplitOptions.RemoveEmptyEntries);
                    _csvArray = new string[lines.Length][];
                    MaxRow = lines.Length;
                    for (int i = 0; i < lines.Length; i++)
                    {
                        // Every separator starts a new cell, including separators inside quotes.
                        // With ';' the line "1;;2" gives three cells, the middle one empty.
                        string[] cells = lines[i].Split(separator);
                        _csvArray[i] = new string[cells.Length];
                        // MaxColumn is the widest row seen. "a;b;c" followed by "1;2" leaves it at
                        // 3.
                        MaxColumn = Math.Max(MaxColumn,
                                             cells.Length);
                        for (int j = 0; j < cells.Length; j++)
                        {
                            _csvArray[i][j] = cells[j];
                        }
                    }
                    return true;
                }
                catch (Exception e)
                {
                    _loggerService.TraceException(e);
                    return false;
                }
            });
        }

        /// <inheritdoc/>
        public Task<string> GetValueAsync(int column, int row)
        {
            return Task.Run(() =>
            {
                try
                {
                    // Indexes are row first, although the parameters are column first. A row or
                    // column out of range, or a call before Parse, lands in the catch and returns
                    // an empty string.
                    return _csvArray[row][column];
                }
                catch (Exception e)
                {
                    _loggerService.TraceException(e);
                    return string.Empty;
                }
            });
        }

        /// <inheritdoc/>
        public Task<string> FindValue(int rowHeader,
                                      string ColumnName)
        {
            return Task.Run(() =>
            {
                try
                {
                    // Scans the header row for a cell that matches the name after trimming both
                    // sides, ignoring case, and returns the cell below it. With header "Name ; Id"
                    // and ColumnName "id", index 1 matches and row rowHeader+1, cell 1 is
                    // returned.
                    for (int i = 0; i < _csvArray[rowHeader].Length; i++)
                    {
                        if (string.Compare(_csvArray[rowHeader][i].Trim(),
                                           ColumnName.Trim(),
                                           StringComparison.OrdinalIgnoreCase) == 0) return _csvArray[rowHeader + 1][i];
                    }
                    // An empty string means the name was not found. If the next row is missing or
                    // too short, the IndexOutOfRangeException is caught below and also yields an
                    // empty string.
                    return string.Empty;
                }
                catch (Exception e)
                {
                    _loggerService.TraceException(e);
                    return string.Empty;
                }
            });
        }

        #endregion Methods
    }
}
