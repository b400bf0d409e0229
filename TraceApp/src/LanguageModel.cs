using TraceApp.Model;

namespace TraceApp
{
    /// <summary>
    /// LanguageModel
    /// </summary>
    public class LanguageModel
    {
        /// <summary>
        /// LanguageEnum
        /// </summary>
        public Lang LanguageEnum { get; set; }

        /// <summary>
        /// DisplayName
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// .ctor
        /// </summary>
        /// <param name="displayName"></param>
        /// <param name="languageEnum"></param>
        public LanguageModel(string displayName, Lang languageEnum)
        {
            DisplayName = displayName;
            LanguageEnum = languageEnum;
        }

        /// <summary>
        /// Display Name
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return DisplayName;
        }
    }
}
