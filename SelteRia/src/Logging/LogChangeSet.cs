/*
 * Detects changed values and keeps one LogChange per change in this list. Each LoggedChange
 * overload reads objectA's property by reflection, passes its value and the new one to DoCheck,
 * which decides whether they differ and appends the entry, then sets objectA's property to the new
 * value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Threading.Tasks;
using SelteRia.Base;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Logging
{
    public class LogChangeSet : List<LogChange>
    {
        public bool DoCheck(String fieldName, object? valueA, object? valueB)
        {
            // Short form for comparisons with no record context: ID 0 and null data name and code.
            return DoCheck(0, null, null, fieldName, valueA, valueB);
        }
        public bool DoCheck(long iD, String? dataName, string? dataCode, String? fieldName, object? valueA, object? valueB)
        {
            // Changed means exactly one value is null, or both are set and Equals is false; boxed
            // int 5 against long 5 counts as a change.
            bool hasChanged = (((valueA == null) && (valueB != null)) || ((valueA != null) && (valueB == null)) || ((valueA != null) && (valueB != null) && (!(valueA.Equals(valueB)))));
            if (hasChanged)
            {
                // Values are stored as their ToString text passed through Utils.Left with a limit
                // of 500.
                Add(new LogChange { 
                    ID = iD,
                    DataName = dataName,
                    DataCode = dataCode,
                    FieldName = fieldName, 
                    StartValue = valueA == null ? null : Utils.Left(valueA.ToString(), 500),
                    EndValue = valueB == null ? null : Utils.Left(valueB.ToString(), 500) });
            }
            return hasChanged;
        }
        public bool LoggedChange(Object objectA, Object objectB, String property)
        {
            // Uses the same property name on both objects.
            return LoggedChange(objectA, objectB, property, property);
        }
        public bool LoggedChange<T>(Object objectA, Object objectB, String property)
        {
            String propertyA = property;
            String propertyB = property;

            return LoggedChange<T>(objectA, objectB, propertyA, propertyB);
        }
        public bool LoggedChange(Object objectA, Object objectB, String propertyA, String propertyB)
        {
            // Both names must be public properties of their objects; GetProperty returns null for
            // an unknown name and the next read then throws.
            PropertyInfo propInfoA = objectA.GetType().GetProperty(propertyA)!;
            PropertyInfo propInfoB = objectB.GetType().GetProperty(propertyB)!;
            object valueA = propInfoA.GetValue(objectA)!;
            object valueB = propInfoB.GetValue(objectB)!;
            // When the property types differ and the new value is not already of the target
            // type, it goes through its text and the target type's converter before the
            // comparison, e.g. the string "42" becomes an int 42.
            if (propInfoA.PropertyType != propInfoB.PropertyType && valueB != null && !propInfoA.PropertyType.IsInstanceOfType(valueB))
                valueB = TypeDescriptor.GetConverter(propInfoA.PropertyType)!.ConvertFrom(valueB.ToString()!)!;
            // The entry is recorded under propertyA's name.
            bool hasChanged = DoCheck(propertyA, valueA, valueB);
            if (hasChanged)
            {
                // Written after recording, so a throwing setter still leaves the entry listed.
                propInfoA.SetValue(objectA, valueB);
            }
            return hasChanged;
        }
        /// <summary>
        /// A new text value for the named property (the string form of the overload below, which
        /// the overload comparing two objects would otherwise also match).
        /// </summary>
        public bool LoggedChange(Object objectA, String propertyA, String valueB) => LoggedChange(objectA, propertyA, (object)valueB);
        /// <summary>
        /// Stores valueB unconverted when it differs, so it must be assignable to the property
        /// type.
        /// </summary>
        public bool LoggedChange(Object objectA, String propertyA, object valueB) 
        {
            PropertyInfo propInfoA = objectA.GetType().GetProperty(propertyA)!;
            object valueA = propInfoA.GetValue(objectA)!;
            bool hasChanged = DoCheck(propertyA, valueA, valueB);
            if (hasChanged)
            {
                propInfoA.SetValue(objectA, valueB);
            }
            return hasChanged;
        }
        /// <summary>
        /// Same comparison as the non-generic two-object form but without text conversion; valueB
        /// is cast to T before it is written.
        /// </summary>
        public bool LoggedChange<T>(Object objectA, Object objectB, String propertyA, String propertyB)
        {
            PropertyInfo propInfoA = objectA.GetType().GetProperty(propertyA)!;
            PropertyInfo propInfoB = objectB.GetType().GetProperty(propertyB)!;
            object valueA = propInfoA.GetValue(objectA)!;
            object valueB = propInfoB.GetValue(objectB)!;
            bool hasChanged = DoCheck(propertyA, valueA, valueB);
            propInfoA.SetValue(objectA, (T)valueB);
            return hasChanged;
        }
        public bool LoggedChange<T>(Object objectA, String propertyA, object valueB)
        {
            PropertyInfo propInfoA = objectA.GetType().GetProperty(propertyA)!;
            object valueA = propInfoA.GetValue(objectA)!;
            bool hasChanged = DoCheck(propertyA, valueA, valueB);
            if (hasChanged)
            {
                // The cast is an unboxing or reference cast, so a boxed long passed for T = int
                // throws InvalidCastException.
                propInfoA.SetValue(objectA, (T)valueB);
            }
            return hasChanged;
        }

        /// <summary>
        /// The base version does nothing and completes at once.
        /// </summary>
        public virtual async Task LogParent(SystemLog log, TDSContext db)
        {
            //do nothing
        }
    }
}
