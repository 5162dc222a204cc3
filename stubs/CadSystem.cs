// Stand-in for the dispatch centre's CAD (computer-aided dispatch), which can't be had here. It only
// holds the CAD's tables in memory, loaded from cad-seed.json when the controller connects; the
// Business commands do the work on them.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using SelvaRia.PublicSafety.MobileResponder.DataContracts.Entities;

namespace SelvaRia.PublicSafety.MobileResponder.Stubs
{
    public class CadSystem
    {
        public List<CadPerson> Personnel { get; set; }

        public List<Unit> Units { get; set; }

        public List<CadGroup> Groups { get; set; }

        public List<EventType> EventTypes { get; set; }

        public List<AgencyEvent> Events { get; set; }

        public List<HospitalRegion> HospitalRegions { get; set; }

        public List<Hospital> Hospitals { get; set; }

        public List<RefuseReason> RefuseReasons { get; set; }

        public List<Disposition> Dispositions { get; set; }

        public List<ActionTakenPicklist> ActionsTaken { get; set; }

        public List<Dictionary<string, string>> Vehicles { get; set; }

        public List<Dictionary<string, string>> Persons { get; set; }

        public List<Dictionary<string, string>> Arrested { get; set; }

        /// <summary>
        /// The events' forms, by event id.
        /// </summary>
        public Dictionary<string, Form> Forms { get; set; } = new Dictionary<string, Form>();

        public static CadSystem Connect(string seedFile)
        {
            return JsonConvert.DeserializeObject<CadSystem>(File.ReadAllText(seedFile));
        }
    }

    public class CadPerson
    {
        public string UserId { get; set; }

        public string Name { get; set; }

        public string Password { get; set; }

        public string AgencyId { get; set; }
    }

    public class CadGroup
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string AgencyId { get; set; }

        public List<string> Units { get; set; }
    }
}
