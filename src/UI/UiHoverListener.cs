/*
 * Each frame sets IsUiTouchActive to whether the EventSystem has a selected object; hovering or
 * touching alone doesn't set it.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI
{
    public class UiHoverListener : MonoBehaviourSingleton<UiHoverListener>
    {
        public bool IsUiTouchActive { get; private set; } = false;
        
        private void Update()
        {
            if(EventSystem.current.currentSelectedGameObject != null)
                IsUiTouchActive = true;
            else
            {
                IsUiTouchActive = false;
            }
        }
    }
}
