/*
 * Holds a target's id and one chosen action, which may only be set to one of the actions given at
 * construction.
 */
using System;
using System.Runtime.Serialization;

namespace JalviBex.Api
{
    [DataContract]
    public class Target
    {
        [DataMember(Name = "id")]
        private readonly string _id;
        [NonSerialized]
        private readonly Action[] _supportedActions;
        [DataMember(Name = "action")]
        private Action _action;

        internal Target(String id, params Action[] actions)
        {
            _id = id;
            _supportedActions = actions;
            // None is assigned directly, bypassing the setter's check, so construction works even
            // when None is not among the supported actions.
            _action = Action.None;
            Enabled = false;
        }

        public bool Enabled { get; set; }

        public Action Action
        {
            get
            {
                return _action;
            }
            set
            {
                if (Array.IndexOf(_supportedActions, value) < 0)
                {
                    throw new ArgumentOutOfRangeException("Provided action is not supoorted by this taget");
                }

                _action = value;
            }
        }
    }
}
