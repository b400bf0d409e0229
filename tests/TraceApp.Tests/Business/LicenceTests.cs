/*
 * Tests licence-driven behaviour through the real services. With no saved sign-in every permission
 * is off, and each licence flag, saved through the login service, turns on only its own
 * permission. DeleteLicenseData empties scans, generic data, products and quality-check lists
 * while keeping the login selection and users, and the tables stay usable afterwards.
 * DeleteAllTable also erases saved ABD drawings and the selected login data.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BRIRETO.TT.ABD.Common.DTO.Data;
using TraceApp.Business;
using TraceApp.Model;
using TraceApp.Model.SQLTableModel;
using Xunit;
using GFProduct = TraceApp.Model.SQLTableModel.GFProduct;

namespace TraceApp.Tests.Business
{
    public class LicenceTests : BusinessTest
    {
        [Fact]
        public async Task EachLicenceFlagOpensItsOwnFeature()
        {
            var settings = Get<ISettingService>();
            // Nothing is saved after BusinessTest's table reset, so every permission reads false.
            var none = await settings.GetPermissionsAsync();
            Assert.False(none.MscanNoGf || none.GeoPosition || none.QualityCheck || none.OtherProducts || none.ABD || none.Torque);

            // Pairs each permission name with the licence field that should turn it on.
            var flags = new (string Name, System.Action<Licence> Enable)[]
            {
                (PermissionDataModel.MscanNoGfName, l => l.enable_auto_welding_with_non_gf_product = true),
                (PermissionDataModel.GeoPositionName, l => l.enable_gnss_rtk_geo_position = true),
                (PermissionDataModel.QualityCheckName, l => l.enable_quality_check = true),
                (PermissionDataModel.OtherProductsName, l => l.enable_other_products = true),
                (PermissionDataModel.ABDName, l => l.enable_abd = true),
                (PermissionDataModel.TorqueName, l => l.enable_torque = true),
            };
            foreach (var flag in flags)
            {
                // A fresh licence per flag, so only the one field set next is true.
                var licence = new Licence { id = 10, name = "Pipeworks" };
                flag.Enable(licence);
                // The latest saved selection is what GetPermissionsAsync reads, so each turn sees
                // one flag.
                await Get<ILoginService>().SaveSelectedLoginDataAsync(Selection(licence));

                var p = await settings.GetPermissionsAsync();
                var open = new Dictionary<string, bool>
                {
                    [PermissionDataModel.MscanNoGfName] = p.MscanNoGf,
                    [PermissionDataModel.GeoPositionName] = p.GeoPosition,
                    [PermissionDataModel.QualityCheckName] = p.QualityCheck,
                    [PermissionDataModel.OtherProductsName] = p.OtherProducts,
                    [PermissionDataModel.ABDName] = p.ABD,
                    [PermissionDataModel.TorqueName] = p.Torque,
                };
                // Only the flag's own name may be on; enabling enable_torque, for example, must
                // yield TorqueName and nothing else.
                Assert.Equal(new[] { flag.Name }, open.Where(x => x.Value).Select(x => x.Key));
            }
        }

        [Fact]
        public async Task LicenceChangeEmptiesTheAssetTablesAndKeepsTheSignIn()
        {
            // Licence 10 is selected before the asset rows are added; its selection must survive
            // the deletion.
            await Get<ILoginService>().SaveSelectedLoginDataAsync(Selection(new Licence { id = 10, enable_abd = true }));
            await Sql.InsertAsync(new User { UserId = 42, Name = "Alex" });
            await Get<IScanService>().AddNewScanAsync(42, "device", "A1", "753911106", null, "A1", null);
            await Get<IGenericDataService>().AddGenericDataAsync(42, "device", "A1", GenericType.Job, "HR-501");
            await Get<IProductService>().InsertProductAsync(new[] { new GFProduct { ArticleRef = "753911106", Standard = true } });
            await Sql.InsertAsync(new QcList { Id = 1, Name = "Electrofusion joint" });

            await Get<IInitializationService>().DeleteLicenseData();

            Assert.Empty(await Sql.GetAllAsync<Scan>());
            Assert.Empty(await Sql.GetAllAsync<GenericData>());
            Assert.Empty(await Sql.GetAllAsync<GFProduct>());
            Assert.Empty(await Sql.GetAllAsync<QcList>());
            Assert.Equal(10, (await Get<ILoginService>().GetSelectedLoginDataAsync()).LicenceId);
            Assert.Single(await Sql.GetAllAsync<User>());
            // The emptied tables are there again for the new licence's data.
            Assert.True(await Get<IScanService>().AddNewScanAsync(42, "device", "B2", "753911106", null, "B2", null));
        }

        [Fact]
        public async Task DeletingAllTablesAlsoErasesTheDrawings()
        {
            var abd = Get<IABDService>();
            // Saving sketch-1 twice keeps one drawing with the later name, so three saves leave
            // two drawings.
            await abd.SaveABD(new Data { DataId = "sketch-1", Name = "Main line" });
            await abd.SaveABD(new Data { DataId = "sketch-1", Name = "Main line, 2nd" });
            await abd.SaveABD(new Data { DataId = "sketch-2", Name = "Branch" });
            Assert.Equal(new[] { "Branch", "Main line, 2nd" }, (await abd.GetAllABD()).Select(x => x.Name).OrderBy(x => x));

            // A selection is saved so the check below can show that DeleteAllTable removes it too.
            await Get<ILoginService>().SaveSelectedLoginDataAsync(Selection(new Licence { id = 10 }));
            await Get<IInitializationService>().DeleteAllTable();
            await Get<IInitializationService>().CreateAllTable();

            // The re-created tables hold no drawings, and the selected login data reads as null.
            Assert.Empty(await abd.GetAllABD());
            Assert.Null(await Get<ILoginService>().GetSelectedLoginDataAsync());
        }
    }
}
