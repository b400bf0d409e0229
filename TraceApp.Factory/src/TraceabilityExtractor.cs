/*
 * Builds a traceability code that ends in a mod-10 check digit and wraps it in a TraceabilityModel
 * whose other fields are empty strings. The ScanProperty overload joins three scanned parts and
 * passes the result to the string overload. The string overload places the digit that
 * ComputeCheckDigit returns.
 */
using TraceApp.Model;

namespace TraceApp.Factory
{
    public static class TraceabilityExtractor
    {
        public static TraceabilityModel TraceabilityWithCheckDigit(ScanProperty scanProperty)
        {
            var traceabilityModel = new TraceabilityModel()
            {
                TraceabilityCode = TraceabilityCodeWithCheckDigit(scanProperty),
                Manufacturer = string.Empty,
                Component = string.Empty,
                SDR = string.Empty,
                Material = string.Empty,
                Dimension = string.Empty,
                BatchNumber = string.Empty
            };

            return traceabilityModel;
        }

        /// <summary>
        /// Returns null unless Tr1, Bat and Tr2 are all non-null and non-empty; the three are
        /// joined in that order, so the model built above can carry a null code.
        /// </summary>
        public static string TraceabilityCodeWithCheckDigit(ScanProperty scanProperty)
        {
            if (scanProperty.Tr1 != null && scanProperty.Tr1.Length > 0 &&
                scanProperty.Bat != null && scanProperty.Bat.Length > 0 &&
                scanProperty.Tr2 != null && scanProperty.Tr2.Length > 0)
            {
                return TraceabilityCodeWithCheckDigit(scanProperty.Tr1 + scanProperty.Bat + scanProperty.Tr2);
            }
            return null;
        }


        /// <summary>
        /// Under 26 characters the digit is appended; at 26 or more the character at index 25 is
        /// replaced, and the digit is computed over the first 25 characters only.
        /// </summary>
        public static string TraceabilityCodeWithCheckDigit(string traceability)
        {
            // The digit covers only the first 25 characters, so running this again on a finished
            // 26-character code writes the same digit back; any characters after index 25 are
            // kept.
            if (traceability.Length < 26)
            {
                traceability += System.Convert.ToString(ComputeCheckDigit(traceability));
            }
            else
            {
                traceability = traceability.Remove(25, 1).Insert(25, System.Convert.ToString(ComputeCheckDigit(traceability.Substring(0, 25))));
            }
            return traceability;
        }

        public static int ComputeCheckDigit(string traceability)
        {
            int totalValue = 0;
            // Weights alternate 3, 1 starting at index 0. Example "123": 1*3 + 2 + 3*3 = 14, 14 %
            // 10 = 4, 10 - 4 = 6. The outer % 10 turns a total ending in 0 into the digit 0
            // instead of 10.
            for (int i = 0; i < traceability.Length; i++)
            {
                int value = (int)char.GetNumericValue(traceability[i]);
                if (i % 2 == 0)
                {
                    totalValue += value * 3;
                }
                else
                {
                    totalValue += value;
                }
            }
            return (10 - (totalValue % 10)) % 10;
        }
    }
}
