/*
 * Serves the shared device requests against the CAD: finding a unit by device IMEI, storing a
 * unit's position, listing message destinations of the user's agency and sending messages. Each
 * method runs its query inside controller.Execute, so it holds the CAD lock and fails with a
 * TimeoutException when the lock stays busy past the wait timeout. SendMessage resolves every
 * destination to unit Ids with UnitsOf and queues one MessageAction per unit in the controller's
 * CADCache, from which devices later fetch it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using log4net;
using SelvaRia.PublicSafety.MobileResponder.DataContracts;
using SelvaRia.PublicSafety.MobileResponder.DataContracts.Actions;
using SelvaRia.PublicSafety.MobileResponder.DataContracts.Entities;
using SelvaRia.PublicSafety.MobileResponder.Stubs;

namespace SelvaRia.PublicSafety.MobileResponder.Business
{
    public class CommonCommands
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly MobileInteroperabilityController controller;

        public CommonCommands(MobileInteroperabilityController controller)
        {
            this.controller = controller;
        }

        /// <summary>
        /// The unit that the CAD assigns to the device, or null.
        /// </summary>
        public string getUnitByImei(string imei)
        {
            return controller.Execute(cad => cad.Units.Where(u => u.Imei == imei).Select(u => u.Id).FirstOrDefault());
        }

        public void UpdateTracker(Credentials credentials, double latitude, double longitude)
        {
            controller.Execute(cad =>
            {
                // FindUnit throws a FaultException when the credentials carry no known unit, and
                // then no position is stored.
                var unit = UnitsCommands.FindUnit(cad, credentials.UnitId);
                unit.Latitude = latitude;
                unit.Longitude = longitude;
            });
        }

        #region Destinations

        /// <summary>
        /// The personnel of the user's agency.
        /// </summary>
        public List<Destination> GetPersonDestinations(string userId)
        {
            return controller.Execute(cad =>
            {
                // An unknown user yields a null agency, and then only entries whose AgencyId is
                // null match; the same holds for the terminal and group lists below.
                string agencyId = AgencyOf(cad, userId);
                return cad.Personnel.Where(p => p.AgencyId == agencyId).Select(p => new Destination { Id = p.UserId, Name = p.Name, Type = "PERSON" }).ToList();
            });
        }

        /// <summary>
        /// The units of the user's agency.
        /// </summary>
        public List<Destination> GetTerminalDestinations(string userId)
        {
            return controller.Execute(cad =>
            {
                string agencyId = AgencyOf(cad, userId);
                return cad.Units.Where(u => u.AgencyId == agencyId).Select(u => new Destination { Id = u.Id, Name = u.Id, Type = "TERMINAL" }).ToList();
            });
        }

        /// <summary>
        /// The groups of units of the user's agency.
        /// </summary>
        public List<Destination> GetGroupDestinations(string userId)
        {
            return controller.Execute(cad =>
            {
                string agencyId = AgencyOf(cad, userId);
                return cad.Groups.Where(g => g.AgencyId == agencyId).Select(g => new Destination { Id = g.Id, Name = g.Name, Type = "GROUP" }).ToList();
            });
        }

        private static string AgencyOf(CadSystem cad, string userId)
        {
            return cad.Personnel.Where(p => p.UserId == userId).Select(p => p.AgencyId).FirstOrDefault();
        }

        #endregion

        /// <summary>
        /// Queues the message for every unit that the destinations reach: a person at the unit where
        /// they are logged on, a terminal at its unit, a group at each of its units. An unknown
        /// destination sends nothing and gets NotFound.
        /// </summary>
        public Result SendMessage(Credentials credentials, string subject, string messageContent, List<Destination> destinations)
        {
            return controller.Execute(cad =>
            {
                // All destinations are resolved before anything is queued, so one unknown
                // destination makes the whole send fail with NotFound and no unit receives the
                // message.
                var targets = destinations.Select(d => UnitsOf(cad, d)).ToList();
                if (targets.Contains(null))
                {
                    logger.WarnFormat("SendMessage from unit {0} - unknown destination", credentials.UnitId);
                    return new Result(ResultCode.NotFound);
                }
                // The person lookups are lazy and run here, still inside Execute. Distinct keeps a
                // unit reached through several destinations to one copy: a person logged on at U1
                // plus a group of U1 and U2 queues one message each for U1 and U2. An empty
                // destination list queues nothing and still returns a plain Result.
                foreach (var unitId in targets.SelectMany(t => t).Distinct())
                {
                    controller.CADCache.Enqueue(unitId, new MessageAction { From = credentials.UserId, Subject = subject, Content = messageContent });
                }
                return new Result();
            });
        }

        private static IEnumerable<string> UnitsOf(CadSystem cad, Destination destination)
        {
            switch (destination.Type)
            {
                case "PERSON":
                    // A known person who is logged on at no unit gives an empty sequence rather
                    // than null, so the send succeeds without reaching anyone.
                    return cad.Personnel.Any(p => p.UserId == destination.Id)
                        ? cad.Units.Where(u => u.LoggedOn && u.UserId == destination.Id).Select(u => u.Id)
                        : null;
                case "TERMINAL":
                    return cad.Units.Any(u => u.Id == destination.Id) ? new[] { destination.Id } : null;
                case "GROUP":
                    // Null when no group has this Id; otherwise the group's own unit list.
                    return cad.Groups.Where(g => g.Id == destination.Id).Select(g => g.Units).FirstOrDefault();
                default:
                    // An unrecognised Type counts as an unknown destination.
                    return null;
            }
        }
    }
}
