/*
 * Serves the picklists for device forms and loads and saves the forms kept per event. Each read
 * copies the CAD's list with ToList under the CAD lock, so callers get their own list. Saved forms
 * are keyed by Num1, which GetUpdatedForm uses as the event Id to find them again.
 */
using System.Collections.Generic;
using System.Linq;
using SelvaRia.PublicSafety.MobileResponder.DataContracts.Entities;

namespace SelvaRia.PublicSafety.MobileResponder.Business
{
    public class FormHandlerCommands
    {
        private readonly MobileInteroperabilityController controller;

        public FormHandlerCommands(MobileInteroperabilityController controller)
        {
            this.controller = controller;
        }

        #region Picklists

        public List<HospitalRegion> GetHospitalRegions(Credentials credentials)
        {
            return controller.Execute(cad => cad.HospitalRegions.ToList());
        }

        public List<Hospital> GetHospitals(Credentials credentials)
        {
            return controller.Execute(cad => cad.Hospitals.ToList());
        }

        public List<RefuseReason> GetRefuseReasons(Credentials credentials)
        {
            return controller.Execute(cad => cad.RefuseReasons.ToList());
        }

        public List<Disposition> GetDispositions(Credentials credentials)
        {
            return controller.Execute(cad => cad.Dispositions.ToList());
        }

        public List<ActionTakenPicklist> GetActionsTaken(Credentials credentials)
        {
            return controller.Execute(cad => cad.ActionsTaken.ToList());
        }

        #endregion

        /// <summary>
        /// The event's saved form; else a new one filled from the event; else an empty one.
        /// </summary>
        public Form GetUpdatedForm(Credentials credentials, string agencyEventId)
        {
            return controller.Execute(cad =>
            {
                Form form;
                // A null event Id skips the saved-form lookup and falls through to the event
                // query.
                if (agencyEventId != null && cad.Forms.TryGetValue(agencyEventId, out form))
                {
                    return form;
                }
                // A form built from the event carries only its Id and patient details, and it is
                // not stored until SaveAndRetrieveForm is called.
                return cad.Events.Where(e => e.Id == agencyEventId)
                    .Select(e => new Form { Num1 = e.Id, PatientName = e.PatientName, Age = e.Age, Months = e.Months, Sex = e.Sex })
                    .FirstOrDefault() ?? new Form();
            });
        }

        /// <summary>
        /// Stores the form under its Num1 and returns it.
        /// </summary>
        public Form SaveAndRetrieveForm(Credentials credentials, Form form)
        {
            return controller.Execute(cad =>
            {
                // A form without Num1 is returned but not stored. A second save with the same Num1
                // replaces the first.
                if (!string.IsNullOrEmpty(form.Num1))
                {
                    cad.Forms[form.Num1] = form;
                }
                return form;
            });
        }
    }
}
