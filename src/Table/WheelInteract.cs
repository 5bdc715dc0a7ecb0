/*
 * Makes the roulette wheel a hold-to-use interactable for the local player. A 0.6 s cast, once
 * finished, asks the table to spin; it is offered only while bets are open and the player is alive
 * and conscious. Hovering lights the wheel renderers through a property block, and the prompt text
 * follows the table's state.
 */
using PeakRoulette.Localization;
using UnityEngine;

namespace PeakRoulette.Table
{
    public class WheelInteract : MonoBehaviour, IInteractibleConstant
    {
        private const float CastSeconds = 0.6f;

        public RouletteTable Table;
        public Renderer[] HoverRenderers;

        private MaterialPropertyBlock _block;
        private bool _hovered;

        /// <summary>
        /// False: the interaction does not stay held after the cast completes.
        /// </summary>
        public bool holdOnFinish => false;

        public bool IsInteractible(Character interactor)
        {
            if (interactor == null || !interactor.IsLocal || Table == null) return false;
            if (interactor.data == null || interactor.data.dead || interactor.data.fullyPassedOut) return false;
            return Table.BetsOpen;
        }

        /// <summary>
        /// Empty because the spin is triggered by Interact_CastFinished.
        /// </summary>
        public void Interact(Character interactor) { }

        public void HoverEnter() => SetHover(true);
        public void HoverExit() => SetHover(false);

        private void SetHover(bool on)
        {
            // Skips redundant calls, so the block is written only when the hover state changes.
            if (_hovered == on || HoverRenderers == null) return;
            _hovered = on;
            // A property block overrides values per renderer without altering the shared material
            // used by other tables.
            if (_block == null) _block = new MaterialPropertyBlock();
            _block.SetFloat("_Interactable", on ? 1f : 0f);
            _block.SetColor("_EmissionColor", on ? new Color(0.4f, 0.3f, 0.1f) : Color.black);
            foreach (var r in HoverRenderers)
                if (r != null) r.SetPropertyBlock(_block);
        }

        public Vector3 Center() => transform.position;
        public Transform GetTransform() => transform;
        public string GetInteractionText()
        {
            if (Table == null) return string.Empty;
            // The busy text is shown while spinning or showing a result; otherwise the player is
            // told to bet first or to spin.
            if (Table.State == RouletteTable.TableState.Spinning || Table.State == RouletteTable.TableState.Result)
                return Loc.T("interact.spin.busy");
            if (!Table.HasBets) return Loc.T("interact.spin.nobets");
            return Loc.T("interact.spin");
        }
        public string GetName() => Loc.T("wheel.name");

        public bool IsConstantlyInteractable(Character interactor) => IsInteractible(interactor);
        public float GetInteractTime(Character interactor) => CastSeconds;

        public void Interact_CastFinished(Character interactor)
        {
            if (interactor == null || !interactor.IsLocal || Table == null) return;
            // The request is made only from the local player's client, matching the check in
            // IsInteractible.
            Table.RequestSpin();
        }

        public void CancelCast(Character interactor) { }
        public void ReleaseInteract(Character interactor) { }
    }
}
