using System;
using System.Collections;
using System.Linq;
using PeakRoulette.Table;
using UnityEngine;

namespace PeakRoulette.Placement
{
    /// <summary>
    /// Stellt nach einem Szenenwechsel die Tische auf: einen neben dem Check-in-Schalter im
    /// Flughafen, einen neben jedem Lagerfeuer auf der Insel.
    /// </summary>
    public static class TablePlacer
    {
        const string AirportScene = "Airport";
        const int AirportId = 0;
        /// <summary>Abstand vom Schalter zur Seite und vom Feuer, in Metern.</summary>
        const float KioskOffset = 3f;
        const float CampfireDistance = 4f;

        public static IEnumerator PlaceForScene(string sceneName)
        {
            // Die Objekte der Szene stehen erst einen Moment nach dem Laden.
            yield return new WaitForSeconds(1f);
            int placed = 0;
            if (sceneName == AirportScene)
            {
                if (Plugin.EnableAtAirport.Value)
                {
                    var kiosk = UnityEngine.Object.FindFirstObjectByType<AirportCheckInKiosk>();
                    if (kiosk == null)
                        RouletteLog.Warning("[Placement] Kein Check-in-Schalter im Flughafen gefunden.");
                    else if (TryBuild(AirportId, kiosk.transform.position + kiosk.transform.right * KioskOffset,
                        kiosk.transform.rotation, true))
                        placed++;
                }
            }
            else if (Plugin.EnableAtCampfires.Value)
            {
                // Die Ids muessen auf allen Clients gleich sein, daher nach Position sortiert.
                var fires = UnityEngine.Object.FindObjectsByType<Campfire>(FindObjectsSortMode.None)
                    .OrderBy(f => f.transform.position.x)
                    .ThenBy(f => f.transform.position.z)
                    .ThenBy(f => f.transform.position.y)
                    .ToArray();
                for (int i = 0; i < fires.Length; i++)
                {
                    var fire = fires[i].transform.position;
                    var position = fire + Vector3.forward * CampfireDistance;
                    // The player side of the table (+z) faces the fire.
                    var rotation = Quaternion.LookRotation(fire - position);
                    if (TryBuild(i + 1, position, rotation, false))
                        placed++;
                }
            }
            RouletteLog.Info($"[Placement] {placed} Tisch(e) in '{sceneName}' aufgestellt.");
        }

        static bool TryBuild(int id, Vector3 position, Quaternion rotation, bool airport)
        {
            try
            {
                TableBuilder.Build(id, position, rotation, airport);
                return true;
            }
            catch (Exception e)
            {
                RouletteLog.Error($"[Placement] Tisch {id} nicht gebaut: {e.Message}");
                return false;
            }
        }
    }
}
