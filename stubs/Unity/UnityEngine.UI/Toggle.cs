// Stand-in for UnityEngine.UI.Toggle and ToggleGroup: isOn raises onValueChanged when it changes; a group keeps one toggle on.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] bool m_IsOn;
        [SerializeField] ToggleEvent m_OnValueChanged = new ToggleEvent();
        ToggleGroup m_Group;

        public bool isOn { get => m_IsOn; set => Set(value, true); }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        /// <summary>Joining a group while on turns the group's other toggles off.</summary>
        public ToggleGroup group
        {
            get => m_Group;
            set
            {
                if (m_Group == value) return;
                if (m_Group != null) m_Group.UnregisterToggle(this);
                m_Group = value;
                if (value == null) return;
                value.RegisterToggle(this);
                if (m_IsOn && IsActive()) value.NotifyToggleOn(this);
            }
        }

        // As the engine does: in an active group that does not allow all off, the last toggle on stays on.
        void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (m_Group != null && IsActive())
            {
                if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this, sendCallback);
                }
            }
            if (sendCallback) m_OnValueChanged.Invoke(m_IsOn);
        }

        /// <summary>A left click on an active, interactable toggle flips it.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] bool m_AllowSwitchOff;
        readonly List<Toggle> m_Toggles = new List<Toggle>();

        public bool allowSwitchOff { get => m_AllowSwitchOff; set => m_AllowSwitchOff = value; }

        // Toggles of the group that take part: alive, enabled and on an active object.
        IEnumerable<Toggle> Members() => m_Toggles.Where(t => t != null && t.IsActive());

        public void RegisterToggle(Toggle toggle)
        {
            if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle);
        }

        public void UnregisterToggle(Toggle toggle) => m_Toggles.Remove(toggle);

        public void NotifyToggleOn(Toggle toggle) => NotifyToggleOn(toggle, true);

        /// <summary>Turns every other toggle of the group off.</summary>
        public void NotifyToggleOn(Toggle toggle, bool sendCallback)
        {
            foreach (var t in Members().ToArray())
            {
                if (t == toggle) continue;
                if (sendCallback) t.isOn = false;
                else t.SetIsOnWithoutNotify(false);
            }
        }

        public bool AnyTogglesOn() => Members().Any(t => t.isOn);

        public IEnumerable<Toggle> ActiveToggles() => Members().Where(t => t.isOn).ToArray();
    }
}
