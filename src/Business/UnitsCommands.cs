/*
 * Changes and reads the state of the CAD's units for devices. Each status command writes a fixed
 * status name, the given comment and an optional code on the credentials' unit through SetStatus,
 * under the CAD lock; PendingMobile also logs the crew off. FindUnit and IsNear are shared with
 * the other command classes, which use them to resolve a unit and to test distance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using SelvaRia.PublicSafety.MobileResponder.Configuration;
using SelvaRia.PublicSafety.MobileResponder.DataContracts.Entities;
using SelvaRia.PublicSafety.MobileResponder.Stubs;

namespace SelvaRia.PublicSafety.MobileResponder.Business
{
    public class UnitsCommands
    {
        private readonly MobileInteroperabilityController controller;

        public UnitsCommands(MobileInteroperabilityController controller)
        {
            this.controller = controller;
        }

        #region Statuses

        public void Acknowledge(Credentials credentials, string comments)
        {
            SetStatus(credentials, "ACKNOWLEDGED", comments);
        }

        public void Enroute(Credentials credentials, string comments)
        {
            SetStatus(credentials, "ENROUTE", comments);
        }

        public void Arrive(Credentials credentials, string comments)
        {
            SetStatus(credentials, "ARRIVED", comments);
        }

        public void Transport(Credentials credentials, string comments)
        {
            SetStatus(credentials, "TRANSPORTING", comments);
        }

        public void TransportArrive(Credentials credentials, string comments)
        {
            SetStatus(credentials, "TRANSPORT_ARRIVED", comments);
        }

        public void TransArrive2(Credentials credentials, string comments)
        {
            SetStatus(credentials, "TRANSPORT_ARRIVED_2", comments);
        }

        public void Available(Credentials credentials, string comments)
        {
            SetStatus(credentials, "AVAILABLE", comments);
        }

        public void Redirect(Credentials credentials, string comments)
        {
            SetStatus(credentials, "REDIRECTED", comments);
        }

        public void IntoService(Credentials credentials, string comments)
        {
            SetStatus(credentials, "IN_SERVICE", comments);
        }

        public void OutOfService(Credentials credentials, string code, string comments)
        {
            // Only this status carries a code. Every other status call writes a null code, which
            // clears one left by an earlier out-of-service.
            SetStatus(credentials, "OUT_OF_SERVICE", comments, code);
        }

        public void Emergency(Credentials credentials)
        {
            // An emergency clears the unit's comment.
            SetStatus(credentials, "EMERGENCY", null);
        }

        /// <summary>
        /// Records the comment and logs the crew off the unit, which waits for a device again.
        /// </summary>
        public void PendingMobile(Credentials credentials, string comments)
        {
            controller.Execute(cad =>
            {
                // The status change and the log-off run in one Execute, so no other command sees
                // the unit in between.
                var unit = SetStatus(cad, credentials, "PENDING_MOBILE", comments, null);
                unit.LoggedOn = false;
                unit.UserId = unit.Crew = unit.Phone = null;
            });
        }

        #endregion

        /// <summary>
        /// The unit that unitId names, or the credentials' own when it is null.
        /// </summary>
        public Unit GetUnit(Credentials credentials, string unitId = null)
        {
            // FindUnit throws a FaultException when the chosen Id matches no unit.
            return controller.Execute(cad => FindUnit(cad, unitId ?? credentials.UnitId));
        }

        /// <summary>
        /// The other logged-on units near the credentials' unit.
        /// </summary>
        public List<Unit> GetNearbyUnits(Credentials credentials)
        {
            return controller.Execute(cad =>
            {
                var unit = FindUnit(cad, credentials.UnitId);
                // The caller's unit is left out by reference, and only logged-on units with a
                // position near it are returned.
                return cad.Units.Where(u => u != unit && u.LoggedOn && IsNear(unit, u.Latitude, u.Longitude)).ToList();
            });
        }

        internal static Unit FindUnit(CadSystem cad, string unitId)
        {
            // Units are matched by exact Id, and no match throws a FaultException that names the
            // Id.
            return cad.Units.FirstOrDefault(u => u.Id == unitId) ?? throw new FaultException("Unidade não encontrada: " + unitId);
        }

        /// <summary>
        /// Whether the position lies within the configured radius of the unit's last position.
        /// </summary>
        internal static bool IsNear(Unit unit, double? latitude, double? longitude)
        {
            // Missing coordinates on either side mean not near.
            if (unit.Latitude == null || latitude == null || longitude == null)
            {
                return false;
            }
            const double radians = Math.PI / 180;
            double lat1 = unit.Latitude.Value * radians, lat2 = latitude.Value * radians;
            double dLon = (longitude.Value - unit.Longitude.Value) * radians;
            // The haversine formula with an Earth radius of 6371 km, so the distance is in
            // kilometres and NearbyRadius is read in kilometres. Example: points 0.01 degrees of
            // latitude apart at the same longitude give a = sin²(0.0000873) ≈ 7.6e-9 and a
            // distance of about 1.11 km.
            double a = Math.Pow(Math.Sin((lat2 - lat1) / 2), 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Pow(Math.Sin(dLon / 2), 2);
            // The radius is read from the configuration section on every call.
            return 2 * 6371 * Math.Asin(Math.Sqrt(a)) <= SMobileResponderSection.GetSection().Map.NearbyRadius;
        }

        private void SetStatus(Credentials credentials, string status, string comments, string code = null)
        {
            controller.Execute(cad => SetStatus(cad, credentials, status, comments, code));
        }

        private static Unit SetStatus(CadSystem cad, Credentials credentials, string status, string comments, string code)
        {
            // Status, code and comment are all overwritten, so a null comment clears the previous
            // one.
            var unit = FindUnit(cad, credentials.UnitId);
            unit.Status = status;
            unit.StatusCode = code;
            unit.Comment = comments;
            return unit;
        }
    }
}
