/*
 * Holds an AND-combined list of game conditions and keeps it in sync with a parallel list of
 * serialized blobs, one per condition. Unity's serialization callbacks, or the explicit
 * SerializeTo and DeserializeFrom pair, convert between the two lists: before saving, each live
 * condition is serialized into SerializedConditions; after loading, the leading type tag of each
 * blob selects a fresh condition class that reads the rest. Evaluate walks only the live list, so
 * it sees nothing until OnAfterDeserialize has rebuilt it.
 */
using System;
using System.Collections.Generic;
using aldetor.statemachine;
using UnityEngine;

namespace aldetor.conditions {

    [System.Serializable]
    public class GameConditionList: ISerializationCallbackReceiver {

        public int DataVersion;
       
        /// <summary>
        /// Live conditions used by Evaluate; being interface-typed, they are not stored by Unity's
        /// default serializer, so SerializedConditions carries their data.
        /// </summary>
        public List<IGameCondition> Conditions = new List<IGameCondition>();
        public List<SerializableData> SerializedConditions = new List<SerializableData>();

        /// <summary>
        /// A fresh GUID per instance, unless DeserializeFrom replaces it with the stored id from
        /// the v2 layout.
        /// </summary>
        public string UniqueId = Guid.NewGuid().ToString();

        public GameConditionList() {

        }


        /// <summary>
        /// Returns true only when every condition passes, stopping at the first failure; an empty
        /// list returns true.
        /// </summary>
        public bool Evaluate( StateMachineContext _ctx ) {

            // Called quite often, we therefore avoid iterators here.
            // Additionally as long as we dont have more than, let's say 1000 conditions, std. iterators might be slower
            for ( int i = 0; i < Conditions.Count; i++) {

                if ( !Conditions[ i ].Evaluate( _ctx ) ) {

                    return false;
                }
            }

            return true;
        }
        
        
        /// <summary>
        /// Maps a type tag to a new, empty condition instance; an unknown tag returns null and that
        /// entry is dropped on load, so a new condition class must be added here or it is never
        /// restored.
        /// </summary>
        private IGameCondition lookupGameCondition( GameConditionType _type ) {
            
            if ( _type == GameConditionType.Tutorial ) {
                return new TutorialCondition();
            }
            
            else if ( _type == GameConditionType.Sector ) {
                return new SectorCondition();
            }
            
            else if ( _type == GameConditionType.Wallet ) {
                return new WalletCondition();
            }
            
            else if ( _type == GameConditionType.Objective ) {
                return new ObjectiveCondition();
            }
            
            else if ( _type == GameConditionType.Ship ) {
                return new ShipCondition();
            }
            
            else if ( _type == GameConditionType.InstantBoost ) {
                return new InstantBoostCondition();
            }

            else if ( _type == GameConditionType.ABGroup ) {
                return new ABGroupCondition();
            }

            else if ( _type == GameConditionType.Ability ) {
                return new AbilityCondition();
            }

            else if ( _type == GameConditionType.Enemy ) {
                return new EnemyCondition();
            }

            else if ( _type == GameConditionType.Variable ) {
                return new ContextVariableCondition();
            }

            else if ( _type == GameConditionType.Promotion ) {
                return new PromoCondition();
            }

            return null;
        }
        
        
        public void SerializeTo( SerializableData _data ) {
            
            // Refreshes SerializedConditions from the live conditions so the written data matches
            // what Evaluate uses.
            OnBeforeSerialize();

            // The marker string lets DeserializeFrom tell this layout, which adds the id, from the
            // older one that starts directly with the count.
            _data.PushString( "##conditionlist_v2##" );
            _data.PushString( UniqueId );
            _data.PushInt( SerializedConditions.Count );
            
            for ( int i = 0; i < SerializedConditions.Count; i++) {
                
                _data.PushSerializableData( SerializedConditions[ i ] );
            }
        }
        
        public void DeserializeFrom( SerializableData _data ) {
            
            SerializedConditions.Clear();

            // The marker is only consumed by the ReadString below when it matches; otherwise the
            // older layout reads its count from the current position.
            string peeked = _data.Peekstring();

            if ( peeked != null && peeked == "##conditionlist_v2##" ) {

                _data.ReadString();
                UniqueId = _data.ReadString();

                int count = _data.ReadInt();
            
                for ( int i = 0; i < count; i++ ) {
                    
                    SerializedConditions.Add( _data.ReadSerializableData() );                
                }
            }

            else {

                // Older data carries no id, so this instance keeps the UniqueId it already had.
                int count = _data.ReadInt();
            
                for ( int i = 0; i < count; i++ ) {
                    
                    SerializedConditions.Add( _data.ReadSerializableData() );                
                }
            }

            // Rebuilds the live conditions from the blobs just read.
            OnAfterDeserialize();
        }
        
        
        public void OnBeforeSerialize() {

            // Clearing first keeps blobs from an earlier save from piling up alongside the new
            // ones.
            SerializedConditions.Clear();
            
            for ( int i = 0; i < Conditions.Count; i++ ) {

                SerializableData d = Conditions[ i ].Serialize();
                SerializedConditions.Add( d );
            }
        }
        
        /// <summary>
        /// Creates the conditions from their SerializableData objects
        /// </summary>
        public void OnAfterDeserialize() {
            Conditions.Clear();
            
            for ( int i = 0; i < SerializedConditions.Count; i++ ) {
                
                SerializableData d = SerializedConditions[ i ];
                // Rewinds the blob so the type tag is read from its start each time this runs on
                // the same data.
                d.ResetReader();
                
                // This tag is the first int each condition's Serialize pushes; its Deserialize
                // then reads only the remaining fields.
                GameConditionType type = (GameConditionType)d.ReadInt();
                
                IGameCondition condition = lookupGameCondition( type );
                
                if ( condition != null ) {
                    
                    condition.Deserialize( d );
                    Conditions.Add( condition );
                }
            }
        }
    }
}
