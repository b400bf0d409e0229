using System.Collections.Generic;
using LanriVex;
using TraceApp.Model;

namespace TraceApp.Services.Interfaces
{
    /// <summary>
    /// Torque measurements of a bolted joint and the limits they are judged against.
    /// </summary>
    public interface IMeasurementService
    {
        bool ValidateBoltNumber(int nbBolts);

        List<TorqueMeasurement> FetchMeasurements(string nbBolts, List<double> measures, ObservableDictionary<TorqueMeasurement.LimitLevel, TorqueLimit> torqueLimits);

        ObservableDictionary<TorqueMeasurement.LimitLevel, TorqueLimit> FetchTorqueLimits(double torqueValue);
    }
}
