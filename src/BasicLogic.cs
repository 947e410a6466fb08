/*
 * Combines several shared-property conditions into one result and writes ValueIfTrue or
 * ValueIfFalse to the property named by VariableName. Start connects the output and registers this
 * component as a dependent of each condition's variable. After that, PropertyUpdated re-evaluates
 * all conditions on each update.
 */
using UnityEngine;
using System;

[System.Serializable]
public class BasicCondition
{
     public string Variable;
     public string Value;
     public SharedProperty Property;
}

public class BasicLogic : MonoBehaviour, ISharedPropertyUser
{
     public string VariableName = string.Empty;
     public string ValueIfTrue = string.Empty;
     public string ValueIfFalse = string.Empty;
     public BasicCondition[] Conditions;
     public bool SetIfFalse = true;
     public enum Expression { and, or, nor, xor };
     public Expression Comparison = Expression.and;

     private SharedProperty Prop;

     void Start()
     {
          this.Prop = InteractionSystem.Connect(this.gameObject, this.VariableName);

          for (int i=0; i<Conditions.Length; i++)
          {
               Conditions[i].Property = InteractionSystem.Depend(this.gameObject, this, Conditions[i].Variable);
          }
     }

     public void PropertyUpdated()
     {
          if (this.Conditions != null)
          {
               bool any = false;
               bool all = true;
               bool none = true;

               foreach (var item in Conditions)
               {
                    // A condition matches when its property's current value equals its expected
                    // Value; any, all and none summarise the matches.
                    if (item.Property.Value != item.Value) all = false; else { any = true; none = false; }
               }

               bool result = false;

               switch (Comparison)
               {
                    case Expression.and:
                         if (all == true) result = true;
                         break;

                    case Expression.or:
                         if (any == true) result = true;
                         break;

                    case Expression.nor:
                         if (none == true) result = true;
                         break;

                    // Here xor means some but not all conditions match: with three conditions and
                    // two matching, any is true and all is false, so the result is true. With no
                    // conditions, and and nor give true, while or and xor give false.
                    case Expression.xor:
                         if (any == true && all == false) result = true;
                         break;
               }

               if (result == true)
               {
                    this.Prop.Set(this.ValueIfTrue, true);
               }
               else if (SetIfFalse) this.Prop.Set(this.ValueIfFalse, true);
          }
     }
}
