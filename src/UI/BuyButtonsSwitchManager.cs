/*
 * Switches the card row between archers and shields by spinning a wheel. Rotate chains three
 * tweens, and CurrentState changes, with the cards reset, when the first tween ends; _moving
 * blocks new switches until the last tween finishes.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Tutorial;
using UnityEngine;

namespace UI
{
public class BuyButtonsSwitchManager : MonoBehaviourSingleton<BuyButtonsSwitchManager>
{
    private bool _moving;
    [SerializeField] private GameObject wheel;
    public enum SwitchStates
    {
        Archers,
        Shields
    }

    public SwitchStates CurrentState { get; private set; }

    private void SetState(SwitchStates state)
    {
        CurrentState = state;
        // Each card resets first, and InitCards then reapplies the saved unlocks for the new side.
        foreach (var card in BuyButtonsManager.Instance.Buttons) card.SwitchState(state);

        BuyButtonsManager.Instance.InitCards();
    }

    public void Switch()
    {
        if(TutorialManager.Instance.LockBuyButtonsSwitch) return;
        if (_moving) return;
        Rotate();

        // The particle turns on 0.45 s in, before the state changes at 0.6 s.
        StartCoroutine(nameof(ShowParticles));
    }

    IEnumerator ShowParticles()
    {
        yield return new WaitForSeconds(0.45f);
        BuyButtonsManager.Instance.particle.SetActive(true);
    }

    void Rotate()
    {
        _moving = true;
        var startState = CurrentState;
        var endState = CurrentState == SwitchStates.Archers ? SwitchStates.Shields : SwitchStates.Archers;
        float targetDegree = 0;
        if (startState == SwitchStates.Archers) targetDegree = 180;
        if (startState == SwitchStates.Shields) targetDegree = 0;

        // Overshoot, then settle. From Archers the wheel goes to 195 degrees in 0.6 s, back to 174
        // in 0.2 s, then to 180 in 0.2 s; from Shields it goes to -15, then 6, then 0, one second
        // in all.
        wheel.transform.DORotate((targetDegree + (targetDegree == 180 ? 15 : -15)) * Vector3.forward, 0.6f).onComplete +=
            () =>
            {
                SetState(endState);
                wheel.transform
                        .DORotate((targetDegree + (targetDegree == 180 ? -6 : 6)) * Vector3.forward, 0.2f).onComplete +=
                    () =>
                    {
                        wheel.transform.DORotate(targetDegree * Vector3.forward, 0.2f).onComplete += () => { _moving = false; };
                    };
            };
    }
}
}
