/*
 * Maps a stored drawing record to a card view model and wires each of the card's commands to one
 * shared click callback. Missing measurement parts leave their fields null, and the point count
 * falls back to 0 and the creation date to DateTime's default. Each command passes which action
 * fired, the card and the command's parameter to the callback.
 */
using System;
using BRIRETO.TT.ABD.Common.DTO.Data;
using TraceApp.Model;
using TraceApp.Resx;
using Xamarin.Forms;

namespace TraceApp.DtoConverters
{
    /// <summary>
    /// Builds the card of an as-built drawing from its stored data.
    /// </summary>
    public static class AbdItemConverter
    {
        public static ABDItem ConvertModelToABDItem(Data data, Action<ABDItemClickType, ABDItem, object> onClick)
        {
            // Measurements may be null, so every read from it below goes through ?. for that.
            var measurements = data.Measurements;
            // Locked alone or Computed alone does not make the card computed-and-locked; both
            // flags must be set.
            var item = new ABDItem
            {
                Id = data.Id,
                DrawingName = data.Name,
                InstallerName = measurements?.Installer?.Name,
                JobNumber = measurements?.Job?.Name,
                ConstructionSite = measurements?.ConstructionSite?.Name,
                NumberPointsInDrawingString = $"{AppResources.tv_numberOfPointsABDrawing}: {measurements?.POIs?.Count ?? 0}",
                CreatedDate = measurements?.CreationTime ?? default(DateTime),
                IsComputedAndLocked = data.Status.HasFlag(AbdStatus.Computed) && data.Status.HasFlag(AbdStatus.Locked)
            };

            // The commands are set after the initializer because each needs the finished item to
            // hand back.
            item.ClickCommand = Report(ABDItemClickType.SingleTap, item, onClick);
            item.DeleteCommand = Report(ABDItemClickType.Delete, item, onClick);
            item.MapCommand = Report(ABDItemClickType.Map, item, onClick);
            item.DocumentsCommand = Report(ABDItemClickType.Documents, item, onClick);
            item.PlanABDCommand = Report(ABDItemClickType.Sketch, item, onClick);
            item.AssetListABDCommand = Report(ABDItemClickType.Assets, item, onClick);
            return item;
        }

        private static Command Report(ABDItemClickType clickType, ABDItem item, Action<ABDItemClickType, ABDItem, object> onClick)
        {
            // With a null callback the command does nothing when run.
            return new Command(parameter => onClick?.Invoke(clickType, item, parameter));
        }
    }
}
