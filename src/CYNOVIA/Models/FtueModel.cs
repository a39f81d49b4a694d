/*
 * Server model with an enabled flag and a tasks level.
 */
using SyneMex.ServerComs.Models;

namespace CYNOVIA.Models
{
    public class FtueModel : BaseModel<FtueModel>
    {
        public bool enabled;
        public int tasksLevel;
    }
}
