/*
 * Turns scan and weld fields into strings. Apart from the qrCode of Serialize, every parameter
 * defaults to null, so callers pass only the values they have.
 */
namespace TraceApp.Business
{
    public interface IWeldinAirSerializer
    {
        string Serialize(string qrCode, string operatorCode = null, string jobcode = null, string pipe1Barcode = null, string pipe2Barcode = null,
                        double?[] pipeLenght = null, double? trenchDepth = null, string sketchNumber = null, double? latitude = null,
                        double? longitude = null, string fusionCode = null);

        string SerializeButtFusion(string operatorCode = null, string jobcode = null);

    }
}
