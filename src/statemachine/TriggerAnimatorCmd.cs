/*
 * A state command that fires an Animator trigger on the context object and finishes either at once
 * or, with Wait, when a named animation event arrives. The Animator and the AnimationEventReceiver
 * are each searched on the object and its parents first, then in its children. When Wait is set
 * but no receiver is found, the command finishes right after setting the trigger.
 */
using UnityEngine;

namespace aldetor.statemachine
{
    public class TriggerAnimatorCmd : IStateCmd
    {
        /// <summary>
        /// Name of the Animator trigger parameter passed to SetTrigger.
        /// </summary>
        public string Trigger;
        public bool Wait;
        /// <summary>
        /// Name of the animation event that ends the wait when Wait is true.
        /// </summary>
        public string Event;

        private StateMachineContext ctx;
        private bool waitForTransitionEnd;
        private Animator animatorComp;

        public event System.Action Finished;

        public StateCmdType Type
        {
            get
            {
                return StateCmdType.TriggerAnimator;
            }
        }

        public void SetContext(StateMachineContext _ctx)
        {
            ctx = _ctx;
        }

        public void OnEnter()
        {
            // A local copy, so a missing receiver can cancel the wait without changing the
            // serialized Wait setting.
            bool doWait = Wait;
            animatorComp = null;
            if (ctx != null)
            {
                GameObject obj = ctx.ContextGameObject;
                if (obj != null)
                {
                    animatorComp = obj.GetComponentInParent<Animator>();
                    if (animatorComp == null) {
                        animatorComp = obj.GetComponentInChildren<Animator>();
                    }
                    if (animatorComp != null)
                    {
                        if (doWait)
                        {
                            AnimationEventReceiver rcv = obj.GetComponentInParent<AnimationEventReceiver>();
                            if (rcv == null)
                            {
                                rcv = obj.GetComponentInChildren<AnimationEventReceiver>();
                            }
                            if (rcv != null)
                            {
                                // Registered before SetTrigger, so the wait is in place before the
                                // triggered animation runs.
                                rcv.WaitForEvent(Event, () => {
                                    if (Finished != null)
                                    {
                                        Finished();
                                    }
                                });
                            }
                            else
                            {
                                doWait = false;
                            }
                        }
                        animatorComp.SetTrigger(Trigger);
                    }
                }
            }

            // doWait is false here when Wait is off or when no receiver was found next to the
            // Animator.
            if (!doWait)
            {
                if (Finished != null)
                {
                    Finished();
                }
            }
        }

        public void OnUpdate(float _dt)
        {
        }

        public void OnKill()
        {
        }

        public void OnDrawGizmo(Transform _transform, bool _selected)
        {
        }

        public SerializableData Serialize()
        {
            // Version 1 layout: command type id, Trigger, Wait, Event.
            SerializableData data = new SerializableData(1);
            data.PushInt((int)StateCmdType.TriggerAnimator);
            data.PushString(Trigger);
            data.PushBool(Wait);
            data.PushString(Event);
            return data;
        }

        public void Deserialize(SerializableData _data)
        {
            Trigger = _data.ReadString();
            Wait = _data.ReadBool();
            Event = _data.ReadString();
        }

        public IStateCmd Clone()
        {
            return new TriggerAnimatorCmd() {
                Trigger = this.Trigger,
                Wait = this.Wait,
                Event = this.Event
            };
        }
    }
}
