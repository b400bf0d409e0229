/*
 * Declares a CSV reader whose Parse takes text and a separator character.
 */
using System.Threading.Tasks;

namespace TraceApp.Business
{
    public interface ICSVReader
    {
        int MaxRow { get; }

        int MaxColumn { get; }

        Task<bool> Parse(string content, char separator);

        /// <summary>
        /// Column comes before row in the argument order.
        /// </summary>
        Task<string> GetValueAsync(int column, int row);

        Task<string> FindValue(int rowHeader, string ColumnName);
    }
}
