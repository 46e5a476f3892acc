/*
 * Converts WBS type and location table rows into view models by copying the id, name and client
 * id, plus the active flag for WBS types; a null argument throws NullReferenceException.
 */
using Syrovex.Database.Tables;
using Syrovex.Models;
using Syrovex.Utils;

namespace Syrovex.Helper
{
    public class ModelMapper : IModelMapper
    {
        public WBSTypeModel MapModel(WBSType type)
        {
            return new WBSTypeModel
            {
                Id = type.WbsTypeId,
                IsActive = type.IsActive,
                ClientId = type.ClientId,
                Name = type.WbsName
            };
        }

        public LocationModel MapModel(Location location)
        {
            return new LocationModel
            {
                Id = location.LocationId,
                Name = location.LocationName,
                ClientId = location.ClientId
            };
        }

    }
}
