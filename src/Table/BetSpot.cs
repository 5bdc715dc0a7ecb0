/*
 * Bet field component that plugs into the game's hold-to-interact system. While bets are open, a
 * local player who is alive and not fully passed out can hold on the field for CastSeconds.
 * Interact_CastFinished then asks the owning RouletteTable to place a chip on Key. The prompt
 * shows the localized reason a bet is refused, or else the chip cost, the player's current stake
 * on this field and the payout.
 */
using PeakRoulette.Localization;
using PeakRoulette.Net;
using UnityEngine;

namespace PeakRoulette.Table
{
    /// <summary>
    /// Setzfeld auf dem Tisch. Gesetzt wird ueber die gehaltene Interaktion des Spiels;
    /// nach kurzer Haltezeit legt der lokale Spieler einen Chip auf das Feld.
    /// </summary>
    public class BetSpot : MonoBehaviour, IInteractibleConstant
    {
        const float CastSeconds = 0.25f;

        public RouletteTable Table;
        public byte Key;
        public GameObject Highlight;

        public bool holdOnFinish => false;

        public bool IsInteractible(Character interactor)
        {
            if (interactor == null || !interactor.IsLocal || Table == null)
                return false;
            if (interactor.data == null || interactor.data.dead || interactor.data.fullyPassedOut)
                return false;
            return Table.BetsOpen;
        }

        /// <summary>
        /// Empty because a bet is placed only when the hold completes, in Interact_CastFinished.
        /// </summary>
        public void Interact(Character interactor)
        {
        }

        public void HoverEnter()
        {
            if (Highlight != null) Highlight.SetActive(true);
        }

        public void HoverExit()
        {
            if (Highlight != null) Highlight.SetActive(false);
        }

        public Vector3 Center()
        {
            return transform.position;
        }

        public Transform GetTransform()
        {
            return transform;
        }

        public string GetInteractionText()
        {
            if (Table == null)
                return string.Empty;
            if (!Table.CanLocalBet(out string reason))
                return Loc.T(reason);
            int cost = RewardService.ChipPercent;
            int own = Table.ChipsOf(RouletteNet.LocalActor, Key);
            int payout = RouletteRules.Payout(Key);
            if (Table.IsAirport)
                return Loc.T("interact.bet.free", payout);
            if (own <= 0)
                return Loc.T("interact.bet", cost, payout);
            // Example: with a chip worth 1 % and 3 chips already on this field, the text receives
            // 1, 3 and the payout.
            return Loc.T("interact.bet.more", cost, own * cost, payout);
        }

        public string GetName()
        {
            return RouletteRules.Name(Key);
        }

        public bool IsConstantlyInteractable(Character interactor)
        {
            return IsInteractible(interactor);
        }

        public float GetInteractTime(Character interactor)
        {
            return CastSeconds;
        }

        public void Interact_CastFinished(Character interactor)
        {
            // Only the local player's own finished cast places a chip. The open-bets condition
            // from IsInteractible is not checked again here.
            if (interactor == null || !interactor.IsLocal || Table == null)
                return;
            Table.LocalBet(Key);
        }

        public void CancelCast(Character interactor)
        {
        }

        public void ReleaseInteract(Character interactor)
        {
        }
    }
}
