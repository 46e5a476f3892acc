/*
 * Converts WBSType and Location table rows into their matching model classes.
 */
using Syrovex.Database.Tables;
using Syrovex.Models;

namespace Syrovex.Helper
{
    public interface IModelMapper
    {
        WBSTypeModel MapModel(WBSType type);
        LocationModel MapModel(Location location);
    }
}
