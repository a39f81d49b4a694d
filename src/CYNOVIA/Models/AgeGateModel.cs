/*
 * Server model holding a minimum age and a list of country codes.
 */
using System;
using SyneMex.ServerComs.Models;

namespace CYNOVIA.Models
{
    public class AgeGateModel : BaseModel<AgeGateModel>
    {
        public int minAge;
        public String[] countryCodes;
    }
}
