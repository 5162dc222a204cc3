/*
 * Searches the CAD's vehicle, person and arrested tables, each a list of records held as
 * field-to-value dictionaries. Every public search names a table and a field and passes a match
 * rule to Find, which runs under the CAD lock and returns all matching records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelvaRia.PublicSafety.MobileResponder.DataContracts.Common;
using SelvaRia.PublicSafety.MobileResponder.Stubs;

namespace SelvaRia.PublicSafety.MobileResponder.Business
{
    /// <summary>
    /// Searches of the CAD's inquiry records.
    /// </summary>
    public class InquiryCommands
    {
        private readonly MobileInteroperabilityController controller;

        public InquiryCommands(MobileInteroperabilityController controller)
        {
            this.controller = controller;
        }

        public InquiryResult FindVehicleByPlate(string plate)
        {
            // Plates match whole, ignoring case. Identification, by contrast, must match exactly,
            // case included.
            return Find(cad => cad.Vehicles, "Plate", value => string.Equals(value, plate, StringComparison.OrdinalIgnoreCase));
        }

        public InquiryResult FindPersonByName(string name)
        {
            return Find(cad => cad.Persons, "Name", value => Contains(value, name));
        }

        public InquiryResult FindPersonByIdentity(string identification)
        {
            return Find(cad => cad.Persons, "Identification", value => value == identification);
        }

        public InquiryResult FindArrestedByName(string name)
        {
            return Find(cad => cad.Arrested, "Name", value => Contains(value, name));
        }

        public InquiryResult FindArrestedByNickname(string nickname)
        {
            return Find(cad => cad.Arrested, "Nickname", value => Contains(value, nickname));
        }

        private InquiryResult Find(Func<CadSystem, List<Dictionary<string, string>>> table, string field, Func<string, bool> matches)
        {
            // Runs the table selector and the match rule under the CAD lock. Records without the
            // field are skipped, so the match rule only sees values that exist.
            return controller.Execute(cad => new InquiryResult
            {
                Records = table(cad).Where(r => r.ContainsKey(field) && matches(r[field])).ToList()
            });
        }

        private static bool Contains(string value, string text)
        {
            // A case-insensitive substring test: searching abc matches a value of xABCy, and an
            // empty search text matches every record that has the field.
            return value.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
