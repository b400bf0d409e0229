/*
 * Decodes a ']'-delimited new-ISO trace code into four region objects and reduces them to an
 * ExtractTraceabilityModel. Decode does all of the parsing. Each of the three public async methods
 * runs Decode on the thread pool through Task.Run and copies its result into a different model
 * shape, so a parse exception shows up as a faulted task instead of being thrown at the call.
 * Private lookup methods turn coded segments into labels and return an empty string for any code
 * they do not list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TraceApp.Factory.NewIso;
using TraceApp.Model;
using TraceApp.Model.Attributes;

namespace TraceApp.Factory
{
    /// <summary>
    /// The DecoderType attribute carries this decoder's type name.
    /// </summary>
    [DecoderType(@"TRACEABILITY_NEWISO2")]
    public class TraceabilityNewIsoDecoder : IDecoderProvider
    {

        /// <summary>
        /// Region 1 counts segment indices from the text after the first four characters, while
        /// regions 3 and 4 count from the start of the whole code. The string is split again for
        /// every field read. A code with too few ']' separators throws IndexOutOfRangeException at
        /// the first missing index.
        /// </summary>
        private ExtractTraceabilityModel Decode(string traceCode)
        {
            // Revision is the two characters at positions 1 and 2. Segments 0 to 7 are type of
            // component, unit system, manufacturer, component type, particularity, dimension, SDR
            // and material. Manufacturer, dimension and SDR are kept as raw text.
            var region1 = new Region1
            {
                Revision = traceCode.Substring(1, 2),
                TypeComponent = GetTypeComponent(traceCode.Substring(4).Split(']')[0]),
                DimensionalUnitSystem = GetDimensionalUnitSystem(traceCode.Substring(4).Split(']')[1]),
                Manufacturer = traceCode.Substring(4).Split(']')[2],
                ComponentType = GetComponentType(traceCode.Substring(4).Split(']')[3]),
                TempComponentParticularity = GetComponentParticularity(traceCode.Substring(4).Split(']')[4]),
                Dimension = traceCode.Substring(4).Split(']')[5],
                DesignSDR = traceCode.Substring(4).Split(']')[6],
                MaterialsManufacturing = GetMaterialUsedForManufacturing(traceCode.Substring(4).Split(']')[7])
            };


            var region2 = new List<Region2>();
            // This branch depends on the exact label that GetTypeComponent returns for code "2",
            // so editing that label turns off fusion-phase parsing. For any other component kind,
            // region 2 stays an empty list.
            if (region1.TypeComponent == "Electrofusion Fitting")
            {
                // Segment 8 is split on '~': element 0 is the phase count, element 1 is the
                // resistance block, and elements 2 onward hold one block per phase.
                var region2Complete = traceCode.Substring(4).Split(']')[8].Split('~');

                // The resistance block needs at least 5 characters. The first 4 are kept as
                // written, the fifth goes through the GetNominalResistance table, and the rest
                // goes through GetVariationNominalResistance. Example "0125A3" gives "0125", "20"
                // and "1 < α ≤ 1,4".
                var eletrofusion = new Eletrofusion
                {
                    NumberOfFusionPhases = region2Complete[0],
                    ResistanceInformation = new EletrofusionInformation
                    {
                        NominalResistance = region2Complete[1].Substring(0, 4),
                        Tolerance = GetNominalResistance(region2Complete[1].Substring(4, 1)),
                        VariationNominalResistance = GetVariationNominalResistance(region2Complete[1].Substring(5))
                    }
                };

                // Convert.ToInt32 throws FormatException when the count is not numeric. The loop
                // reads element i + 1, so a count of 2 reads elements 2 and 3 and needs that many
                // '~' parts; a count of 0 adds no phases.
                for (int i = 1; i <= Convert.ToInt32(eletrofusion.NumberOfFusionPhases); i++)
                {
                    // Each phase block needs at least 11 characters: 1 mode code, 4 for level, 4
                    // for target and 2 for time. Example "10230004560" gives the U-t mode label,
                    // level "0230", target "0045" and time "60".
                    var region2Substring = region2Complete[i + 1];
                    region2.Add(new Region2
                    {
                        TypeOfRegulation = GetTypeOfRegulation(region2Substring.Substring(0, 1)),
                        LevelOfRegulation = region2Substring.Substring(1, 4),
                        NominalTargetHeating = region2Substring.Substring(5, 4),
                        HeatingTime = region2Substring.Substring(9, 2)
                    });
                }
            }

            // Region 3 reads segments 9 to 15 of the whole code split on ']'. Batch number and
            // compound name stay as raw text, and the other fields go through lookup tables.
            var region3 = new Region3
            {
                BatchNumber = traceCode.Split(']')[9],
                NameOfCompound = traceCode.Split(']')[10],
                MfrType = GetMFRType(traceCode.Split(']')[11]),
                TypeOfMaterial= GetTypeOfMaterial(traceCode.Split(']')[12]),
                ProductionSite = GetTypeOfMaterial(traceCode.Split(']')[13]),
                LengthOfComponents = GetTypeOfMaterial(traceCode.Split(']')[14]),
                SerialNumber = GetTypeOfMaterial(traceCode.Split(']')[15])
            };

            // Item code, ASTM text and website are segments 16 to 18. The checksum is always the
            // last segment, however many segments the code has.
            var region4 = new Region4
            {
                ItemCode = traceCode.Split(']')[16],
                TraceabilityASTMF2897 = traceCode.Split(']')[17],
                Website = traceCode.Split(']')[18],
                CalculatedChecksum = traceCode.Split(']')[traceCode.Split(']').Length - 1],
            };

            // The list is always created, so it is empty rather than null when there are no extra
            // segments.
            region4.AdditionalInformation = new List<string>();

            // Segments from 19 up to, but not including, the checksum are extras; empty ones,
            // which come from adjacent ']' characters, are skipped. With 22 segments, 19 and 20
            // are checked and 21 is the checksum.
            for (int i = 19; i < traceCode.Split(']').Length - 1; i++)
            {
                if (!string.IsNullOrEmpty(traceCode.Split(']')[i]))
                {
                    region4.AdditionalInformation.Add(traceCode.Split(']')[i]);
                }
            }

            var iso = new ISO
            {
                Region1 = region1,
                Region2 = region2,
                Region3 = region3,
                Region4 = region4
            };

            // Component falls back to the particularity label when the component type code was not
            // listed and mapped to an empty string. Material joins the material type and the
            // manufacturing material with '/'. For example, codes "0" and "12" give "Virgin
            // material/PE 100".
            return new ExtractTraceabilityModel
            {
                BatchNumber = region3.BatchNumber,
                Manufacturer = region1.Manufacturer,
                Component = string.IsNullOrEmpty(region1.ComponentType) ? region1.TempComponentParticularity : region1.ComponentType,
                Dimension = region1.Dimension,
                Material = $"{region3.TypeOfMaterial}/{region1.MaterialsManufacturing}",
                SDR = region1.DesignSDR,
                ItemCode = region4.ItemCode
            };
        }

        /// <summary>
        /// Copies the decoded fields into a new ExtractTraceabilityModel on the thread pool; any
        /// exception from Decode faults the returned task.
        /// </summary>
        public Task<ExtractTraceabilityModel> DecodeAsync(string traceCode)
        {
            return Task.Run(() =>
            {
                var extractTraceabilityModel = Decode(traceCode);

                return new ExtractTraceabilityModel
                {
                    BatchNumber = extractTraceabilityModel.BatchNumber,
                    Component = extractTraceabilityModel.Component,
                    Dimension = extractTraceabilityModel.Dimension,
                    Manufacturer = extractTraceabilityModel.Manufacturer,
                    Material = extractTraceabilityModel.Material,
                    SDR = extractTraceabilityModel.SDR,
                    ItemCode = extractTraceabilityModel.ItemCode
                };
            });
        }

        /// <summary>
        /// Runs the full Decode but keeps only component and manufacturer, so a malformed later
        /// segment still faults this task.
        /// </summary>
        public Task<ExtractTraceabilityLightModel> DecodeLightAsync(string traceCode)
        {
            return Task.Run(() =>
            {
                var extractTraceabilityModel = Decode(traceCode);

                return new ExtractTraceabilityLightModel
                {
                    Component = extractTraceabilityModel.Component,
                    Manufacturer = extractTraceabilityModel.Manufacturer
                };
            });
        }

        /// <summary>
        /// Returns the same fields as DecodeAsync plus TraceabilityCode, which is the input string
        /// unchanged and not recomputed with a check digit.
        /// </summary>
        public Task<TraceabilityModel> DecodeWholeAsync(string traceCode)
        {
            return Task.Run(() =>
            {
                var extractTraceabilityModel = Decode(traceCode);

                return new TraceabilityModel
                {
                    BatchNumber = extractTraceabilityModel.BatchNumber,
                    Component = extractTraceabilityModel.Component,
                    Dimension = extractTraceabilityModel.Dimension,
                    Manufacturer = extractTraceabilityModel.Manufacturer,
                    Material = extractTraceabilityModel.Material,
                    SDR = extractTraceabilityModel.SDR,
                    TraceabilityCode = traceCode,
                    ItemCode = extractTraceabilityModel.ItemCode
                };
            });
        }

        /// <summary>
        /// Maps the two-digit codes "00" to "35". A single-digit form such as "1" does not match
        /// and gives an empty string, which makes Decode fall back to the particularity for
        /// Component.
        /// </summary>
        private string GetComponentType(string code)
        {
            switch (code)
            {
                case @"00":
                    return "Other Components";
                case @"01":
                    return "Pipe Straight";
                case @"02":
                    return "Pipe Coiled";
                case @"03":
                    return "Socket";
                case @"04":
                    return "Tapping Saddle";
                case @"05":
                    return "Branching saddle";
                case @"06":
                    return "Elbow 90";
                case @"07":
                    return "Elbow 45";
                case @"08":
                    return "Elbow Undefined";
                case @"09":
                    return "Tee";
                case @"10":
                    return "End Cap";
                case @"11":
                    return "Reducer";
                case @"12":
                    return "Swept Bend";
                case @"13":
                    return "Flange Adapter";
                case @"14":
                    return "Mechanical Fitting";
                case @"15":
                    return "Pe Body Valve Quarter Turn";
                case @"16":
                    return "Pe Body Valve Multi Turn";
                case @"17":
                    return "NonPe Body Valve QT";
                case @"18":
                    return "NonPe Body Valve MT";
                case @"19":
                    return "Repair Fitting";
                case @"20":
                    return "Transition Fitting";
                case @"21":
                    return "WallChannel Rigid";
                case @"22":
                    return "WallChannel Flexible";
                case @"23":
                    return "Pressure Tapping Valve";
                case @"24":
                    return "Ventilation End Cap";
                case @"25":
                    return "Stop Off Saddle";
                case @"26":
                    return "Cap For Tapping Saddle";
                case @"27":
                    return "Pe Steel Transition Fitting Threaded";
                case @"28":
                    return "Pe Brass Transition Fitting Threaded";
                case @"29":
                    return "Excess Flow Valve";
                case @"30":
                    return "Cross";
                case @"31":
                    return "Manhole";
                case @"32":
                    return "Filter";
                case @"33":
                    return "Wall Plate";
                case @"34":
                    return "Gas Excess Flow Valve Integrated In A Socket";
                case @"35":
                    return "Anchoring Bracket";
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Maps "0" to "3" to a unit system name; any other value gives an empty string.
        /// </summary>
        private string GetDimensionalUnitSystem(string code)
        {
            switch (code)
            {
                case @"0":
                    return "MetricSystem";
                case @"1":
                    return "IPS";
                case @"2":
                    return "DIPS";
                case @"3":
                    return "CTS";
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Maps "0" to "4" to a component kind. Decode compares the label for "2" word for word to
        /// decide whether to parse fusion phases.
        /// </summary>
        private string GetTypeComponent(string code)
        {
            switch (code)
            {
                case @"0":
                    return "Other Component";
                case @"1":
                    return "Pipe";
                case @"2":
                    return "Electrofusion Fitting";
                case @"3":
                    return "Spigot Fitting";
                case @"4":
                    return "Mechanical Fitting";
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Maps "0" to "2" to a material origin label; any other value gives an empty string.
        /// </summary>
        private string GetTypeOfMaterial(string code)
        {
            switch (code)
            {
                case @"0":
                    return "Virgin material";
                case @"1":
                    return "100 % reprocessable material";
                case @"2":
                    return "Virgin + reprocessable material";
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Maps "0" to "9" to an MFR range label; any other value gives an empty string.
        /// </summary>
        private string GetMFRType(string code)
        {
            switch (code)
            {
                case @"0":
                    return "MFR value not specifieda";
                case @"1":
                    return "MFR ≤ 5";
                case @"2":
                    return "5 < MFR ≤ 7";
                case @"3":
                    return "7 < MFR ≤ 10";
                case @"4":
                    return "10 < MFR ≤ 15";
                case @"5":
                    return "15 < MFR ≤ 20";
                case @"6":
                    return "20 < MFR ≤ 25";
                case @"7":
                    return "25 < MFR ≤ 32";
                case @"8":
                    return "32 < MFR ≤ 40";
                case @"9":
                    return "MFR > 40";
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Maps "1" to "6" to a regulation mode description. There is no entry for "0", so it gives
        /// an empty string.
        /// </summary>
        private string GetTypeOfRegulation(string code)
        {
            switch (code)
            {
                case @"1":
                    return "Mode U-t: voltage regulation with heating time";
                case @"2":
                    return "Mode I-t: current intensity regulation with heating time";
                case @"3":
                    return "Mode U-E: voltage regulation with heating energy 3";
                case @"4":
                    return "Mode I-E: current intensity regulation with heating energy 4";
                case @"5":
                    return "Mode P-t: power regulation with heating time. 5";
                case @"6":
                    return "Mode P-E: power regulation with heating energy. 6";
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive. Only "0" to "9" and upper-case "A" to "C" are
        /// listed, so "a" or a two-character remainder gives an empty string. The labels are fixed
        /// text that uses a comma as the decimal mark.
        /// </summary>
        private string GetVariationNominalResistance(string code)
        {
            switch (code)
            {
                case @"0":
                    return "0";
                case @"1":
                    return "0 < α ≤ 0,5";
                case @"2":
                    return "0,5 < α ≤ 1";
                case @"3":
                    return "1 < α ≤ 1,4";
                case @"4":
                    return "1,4 < α ≤ 1,8";
                case @"5":
                    return "1,8 < α ≤ 2,4";
                case @"6":
                    return "2,4 < α ≤ 3,2";
                case @"7":
                    return "3,2 < α ≤ 4";
                case @"8":
                    return "4 < α ≤ 5";
                case @"9":
                    return "5 < α ≤ 6";
                case @"A":
                    return "0 < α ≤ 1";
                case @"B":
                    return "1 < α ≤ 4";
                case @"C":
                    return "4 < α ≤ 6";
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Uses the same code set as GetVariationNominalResistance, "0" to "9" and "A" to "C". The
        /// values use a comma as the decimal mark and are returned as text, not numbers.
        /// </summary>
        private string GetNominalResistance(string code)
        {
            switch (code)
            {
                case @"0":
                    return "2,5";
                case @"1":
                    return "5";
                case @"2":
                    return "6";
                case @"3":
                    return "7";
                case @"4":
                    return "7,5";
                case @"5":
                    return "8";
                case @"6":
                    return "10";
                case @"7":
                    return "12";
                case @"8":
                    return "15";
                case @"9":
                    return "19";
                case @"A":
                    return "20";
                case @"B":
                    return "24";
                case @"C":
                    return "30";
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Codes are two digits, sparse, and grouped by leading digit. An unlisted pair such as
        /// "16" gives an empty string, which still goes after the '/' in Material, producing for
        /// example "Virgin material/".
        /// </summary>
        private string GetMaterialUsedForManufacturing(string materialUsedForManufacturing)
        {
            switch (materialUsedForManufacturing)
            {
                case @"00":
                    return "Other material";
                case @"11":
                    return "PE 80";
                case @"12":
                    return "PE 100";
                case @"13":
                    return "PE 100 RC";
                case @"14":
                    return "PE 100 RT Type 1";
                case @"15":
                    return "PE 100 RT Type 2";
                case @"31":
                    return "PE 3710";
                case @"32":
                    return "PE 4608";
                case @"33":
                    return "PE 4708";
                case @"34":
                    return "PE 4710";
                case @"51":
                    return "Copper";
                case @"52":
                    return "Copper alloys";
                case @"61":
                    return "Spheroidal graphite cast iron";
                case @"62":
                    return "Malleable cast iron";
                case @"63":
                    return "Steel";
                case @"64":
                    return "Stainless steel";
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Digits "0" to "4" and letters "A" to "D" share one table. The result reaches Component
        /// only when the component type lookup returned an empty string.
        /// </summary>
        private string GetComponentParticularity(string componentParticularity)
        {
            switch (componentParticularity)
            {
                case @"0":
                    return "Other";
                case @"1":
                    return "co-extruded layers";
                case @"2":
                    return "Solid wall";
                case @"3":
                    return "PE pipes with a peelable layer";
                case @"4":
                    return "Barrier pipe";
                case @"A":
                    return "Monofilar";
                case @"B":
                    return "Bifilar";
                case @"C":
                    return "Single socket";
                case @"D":
                    return "Multi socket";
                default:
                    return String.Empty;
            }
        }
    }
}
