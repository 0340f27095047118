/*
 * Availability check that always reports the command as available, whatever categories are
 * selected.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace ElraLor.LiveSync.Revit.Commands
{
    public class CommandAvailabilityAll : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return true;
        }
    }
}
