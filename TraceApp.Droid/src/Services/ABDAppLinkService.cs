/*
 * Supplies the Android folder for ABD drawings on top of the shared app-link base class, passing
 * the URI, inter-app and logging dependencies straight to the base constructor.
 */
using TorviTra.Interfaces;
using ObdaRa.InterApp.Interface;
using System;
using System.Threading.Tasks;
using TraceApp.DAL;
using TraceApp.Services;

namespace TraceApp.Droid.Services
{
    public class ABDAppLinkService : ABDAppLinkServiceAbstract
    {

        public ABDAppLinkService(IUriHandler uriHandler, IUriRoute uriRoute, IUriFix uriFix, IInterApp interApp, ILoggerService logger) : base(uriHandler, uriRoute, uriFix, interApp, logger) {}


        public override Task<string> GetFolderForABDDrawing()
        {
            try
            {
                var folderPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "ABD/Sketch");
                // CreateDirectory does nothing if the folder already exists, so every call returns
                // the same path without error.
                System.IO.Directory.CreateDirectory(folderPath);

                return Task.FromResult(folderPath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
