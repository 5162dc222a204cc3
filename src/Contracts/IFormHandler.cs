/*
 * Declares a WCF contract for form work: lookup lists (hospital regions, hospitals, refuse
 * reasons, dispositions, actions taken) each come back wrapped in Result, and a form is fetched by
 * agency event id or sent and returned in one call.
 */
using System.Collections.Generic;
using System.ServiceModel;
using SelvaRia.PublicSafety.MobileResponder.DataContracts;
using SelvaRia.PublicSafety.MobileResponder.DataContracts.Entities;

namespace SelvaRia.PublicSafety.MobileResponder.Contracts
{
    /// <summary>
    /// ConfigurationName is the name that endpoint configuration uses for this contract, in place
    /// of the interface's full type name.
    /// </summary>
    [ServiceContract(ConfigurationName = "MobileResponder.IFormHandler")]
    public interface IFormHandler
    {
        [OperationContract]
        Result<List<HospitalRegion>> GetHospitalRegions();

        [OperationContract]
        Result<List<Hospital>> GetHospitals();

        [OperationContract]
        Result<List<RefuseReason>> GetRefuseReasons();

        [OperationContract]
        Result<List<Disposition>> GetDispositions();

        [OperationContract]
        Result<List<ActionTakenPicklist>> GetActionsTaken();

        [OperationContract]
        Result<Form> GetUpdatedForm(string agencyEventId);

        [OperationContract]
        Result<Form> SaveAndRetrieveForm(Form form);

        [OperationContract]
        Result<string> TestFormPassing(Form form);
    }
}
