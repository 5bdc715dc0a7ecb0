/*
 * Keeps a set of IDs of the tables the local player is near. While that set is non-empty, the
 * game's interaction distance is widened to at least Extended; once it empties, the saved distance
 * is restored. Apply acts only when the wanted state changes, so repeated reports leave the
 * distance alone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PeakRoulette.Table
{
    /// <summary>
    /// Vergroessert die Interaktionsreichweite des Spiels, solange der Spieler bei mindestens
    /// einem Tisch steht, und stellt danach die urspruengliche Reichweite wieder her.
    /// </summary>
    static class InteractionRange
    {
        const float Extended = 3.4f;

        static float _original = -1f;
        static readonly HashSet<int> NearTables = new HashSet<int>();
        static bool _extended;

        public static void Report(int tableId, bool near)
        {
            if (near) NearTables.Add(tableId);
            else NearTables.Remove(tableId);
            Apply();
        }

        public static void Forget(int tableId)
        {
            if (NearTables.Remove(tableId))
                Apply();
        }

        static void Apply()
        {
            try
            {
                var interaction = Interaction.instance;
                // If the interaction instance is missing, _extended stays unchanged, so the next
                // report tries again.
                if (interaction == null)
                    return;
                bool wanted = NearTables.Count > 0;
                if (wanted == _extended)
                    return;
                if (wanted)
                {
                    // Saved only when switching to extended, so a restore returns the distance as
                    // it was just before. Max never shortens a reach that is already larger.
                    _original = interaction.distance;
                    interaction.distance = Mathf.Max(interaction.distance, Extended);
                }
                else if (_original > 0f)
                {
                    interaction.distance = _original;
                }
                _extended = wanted;
            }
            catch (Exception e)
            {
                RouletteLog.Debug($"[Range] {e.Message}");
            }
        }
    }
}
