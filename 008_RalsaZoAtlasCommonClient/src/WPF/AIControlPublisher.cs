/*
 * Connects a source of control-selection changes with handlers that edit the selected control's
 * properties. The publisher creates and owns a single listener that holds a reference back to it.
 * NotifyControlSelectionChanged passes through the listener to each subscribed selection delegate
 * in subscription order. The listener's NotifyControlPropertiesUpdated goes back through the
 * publisher to the one delegate given at construction.
 */
using RalsaZo.Atlas.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalsaZo.Atlas.CommonClient.WPF
{
    /// <summary>
    /// Publisher and delegates for getting AIControl properties when user has selected a control
    /// </summary>
    public class AIControlPublisher
    {
        private AIControlListener _controlListener;
        private AIControlPropertiesDelegate _onControlPropertiesUpdated;

        public AIControlPublisher(AIControlPropertiesDelegate onControlPropertiesUpdated)
        {
            _controlListener = new AIControlListener(this);
            // The delegate is not checked here but is invoked on every property update, so a null
            // delegate throws at that point.
            _onControlPropertiesUpdated = onControlPropertiesUpdated;
        }

        public AIControlListener GetListener()
        {
            return _controlListener;
        }
        public void NotifyControlSelectionChanged(AIControlProperties controlProperties, NameValueNodeClass dependencyList)
        {
            _controlListener.OnSelectionChanged(controlProperties, dependencyList);
        }

        public void OnControlPropertiesUpdated(AIControlProperties controlProperties)
        {
            _onControlPropertiesUpdated.Invoke(controlProperties);
        }
    }
    public class AIControlListener
    {
        AIControlPublisher _publisher;
        private List<AIControlPropertiesSelectionDelegate> _listenersSelectionChanged = new List<AIControlPropertiesSelectionDelegate>();

        public AIControlListener(AIControlPublisher publisher)
        {
            _publisher = publisher;
        }
        public void Subscribe(AIControlPropertiesSelectionDelegate listenerOnSelectionChanged)
        {
            // Delegates compare equal when they have the same target and method, so subscribing
            // the same handler twice still produces only one call per change.
            if (!_listenersSelectionChanged.Contains(listenerOnSelectionChanged))
            {
                _listenersSelectionChanged.Add(listenerOnSelectionChanged);
            }
        }

        public void Unsubscribe(AIControlPropertiesSelectionDelegate listenerOnSelectionChanged)
        {
            _listenersSelectionChanged.Remove(listenerOnSelectionChanged);
        }

        public void OnSelectionChanged(AIControlProperties controlProperties, NameValueNodeClass dependencyList)
        {
            // The list is enumerated directly, so a handler that subscribes or unsubscribes during
            // this loop makes foreach throw InvalidOperationException.
            foreach (var listener in _listenersSelectionChanged)
            {
                listener(controlProperties, dependencyList);
            }
        }

        public void NotifyControlPropertiesUpdated(AIControlProperties controlProperties)
        {
            _publisher.OnControlPropertiesUpdated(controlProperties);
        }
    }

    public class AIControlProperties
    {

        public AIControlProperties() { }

        public string ControlName { get; set; }

    }
}
