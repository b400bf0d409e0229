/*
 * Builds the ordered list of torque measurements for a bolted joint and the limits each value is
 * judged against. FetchMeasurements turns a bolt count into bolt entries, each reading its value
 * from the measures list, and attaches the given limits dictionary to every entry.
 * FetchTorqueLimits derives a valid band and an upper error limit from a nominal torque.
 * ValidateBoltNumber checks a count against the counts listed below.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanriVex;
using TraceApp.Services.Interfaces;
using TraceApp.Model;

namespace TraceApp.Services
{
    class MeasurementService : IMeasurementService
    {
        /// <summary>
        /// Half-width of the valid band, as a percentage of the nominal torque.
        /// </summary>
        private double rangeAcceptable = 10; // in %
        #region valid scenario
        /// <summary>
        /// Bolt counts that have a dedicated case in FetchMeasurements.
        /// </summary>
        public HashSet<int> validBoltNumbers = new HashSet<int>()
        {
            3, 4, 6, 8, 10, 12, 14, 16, 20, 24, 28, 32
        };
        #endregion

        public bool ValidateBoltNumber(int nbBolts)
        {
            return validBoltNumbers.Contains(nbBolts);
        }

        public List<TorqueMeasurement> FetchMeasurements(string nbBolts, List<double> measures, ObservableDictionary<TorqueMeasurement.LimitLevel, TorqueLimit> torqueLimits)
        {
            // nbBolts must be an integer string; int.Parse throws otherwise.
            int boltNumber = int.Parse(nbBolts);

            // Without measures, boltNumber + 1 zeros are used (8 bolts gives nine zeros), so every
            // bolt name produced for the supported counts finds a value.
            if (measures == null)
                measures = new List<double>(new double[boltNumber]) { 0 };

            // Apply rotation
            List<int> rotations;
            List<int> sequence;

            // Each entry's name is rotation + sequence index, and its value is measures[name - 1].
            // The outer loop walks the sequence and the inner loop the rotations. For 8 bolts,
            // rotations {1, 5} and sequence {0, 2, 1, 3} yield bolts 1, 5, 3, 7, 2, 6, 4, 8, so
            // each number appears once.
            switch (boltNumber)
            {
                case 3:
                    rotations = new List<int> { 1 };
                    sequence = new List<int> { 0, 1, 2 };
                    break;
                case 4:
                    rotations = new List<int> { 1 };
                    sequence = new List<int> { 0, 2, 1, 3 };
                    break;
                case 6:
                    rotations = new List<int> { 1 };
                    sequence = new List<int> { 0, 3, 5, 1, 4, 2 };
                    break;
                case 8:
                    rotations = new List<int> { 1, 5 };
                    sequence = new List<int> { 0, 2, 1, 3 };
                    break;
                case 10:
                    rotations = new List<int> { 1 };
                    sequence = new List<int> { 0, 7, 2, 9, 4, 1, 6, 3, 8, 5 };
                    break;
                case 12:
                    rotations = new List<int> { 1, 5, 9 };
                    sequence = new List<int> { 0, 2, 1, 3 };
                    break;
                case 14:
                    rotations = new List<int> { 1 };
                    sequence = new List<int> { 0, 10, 7, 2, 12, 9, 4, 1, 11, 6, 3, 13, 8, 5 };
                    break;
                case 16:
                    rotations = new List<int> { 1, 9, 5, 13 };
                    sequence = new List<int> { 0, 2, 1, 3 };
                    break;
                case 20:
                    rotations = new List<int> { 1, 13, 5, 17, 9 };
                    sequence = new List<int> { 0, 2, 1, 3 };
                    break;
                case 24:
                    rotations = new List<int> { 1, 9, 17, 5, 13, 21 };
                    sequence = new List<int> { 0, 2, 1, 3 };
                    break;
                case 28:
                    rotations = new List<int> { 1, 17, 9, 21, 5, 13, 25 };
                    sequence = new List<int> { 0, 2, 1, 3 };
                    break;
                case 32:
                    rotations = new List<int> { 1, 29, 13, 21, 5, 25, 9, 17 };
                    sequence = new List<int> { 0, 2, 1, 3 };
                    break;
                // Any other count gets the 4-bolt order 1, 3, 2, 4, whatever the count is.
                default:
                    rotations = new List<int> { 1 };
                    sequence = new List<int> { 0, 2, 1, 3 };
                    break;
            }

            var measurements = new List<TorqueMeasurement>();

            foreach (var sequenceIndex in sequence)
            {
                foreach (var rotation in rotations)
                {
                    // Entries start untorqued and unlocked, with the unit fixed to "Nm".
                    measurements.Add(new TorqueMeasurement()
                    {
                        Name = rotation + sequenceIndex,
                        Value = measures[rotation + sequenceIndex - 1],
                        Unit = "Nm",
                        TorqueRequiredInfo = torqueLimits,
                        IsTorqued = false,
                        IsLocked = false
                    });
                }
            }
            return measurements;
        }

        public ObservableDictionary<TorqueMeasurement.LimitLevel, TorqueLimit> FetchTorqueLimits(double torqueValue)
        {
            // For a nominal 100 Nm the valid band is 90 to 110. The error band runs from 0 to 130%
            // of nominal, rounded up to a multiple of ten: 100 gives 130, and 95 gives 123.5,
            // which rounds up to 130.
            double range = torqueValue * (rangeAcceptable / 100);
            var errorLimit = Math.Ceiling((torqueValue * 1.30) / 10) * 10;
            var errorLimitLevel = new TorqueLimit()
            {
                MinValue = 0,
                MaxValue = errorLimit,
                Unit = TorqueMeasurement.TorqueUnitType.NM
            };
            var validLimitLevel = new TorqueLimit()
            {
                MinValue = torqueValue - range,
                MaxValue = torqueValue + range,
                Unit = TorqueMeasurement.TorqueUnitType.NM
            };

            return new ObservableDictionary<TorqueMeasurement.LimitLevel, TorqueLimit>()
            {
                { TorqueMeasurement.LimitLevel.VALID_LEVEL, validLimitLevel },
                { TorqueMeasurement.LimitLevel.ERROR_LEVEL, errorLimitLevel }
            };
        }
    }
}
