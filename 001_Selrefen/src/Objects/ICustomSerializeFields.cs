using System.Reflection;

namespace Selrefen.Objects
{
    /// <summary>
    /// Implemented by objects that want to custom serialize fields.
    /// </summary>
    public interface ICustomSerializeFields
    {
        /// <summary>
        /// Called to determine if the field should be custom serialized.
        /// </summary>
        /// <param name="field">The field being serialized.</param>
        /// <returns>True to custom serialize; otherwise, false.</returns>
        bool IsCustomSerializedField(FieldInfo field);

        /// <summary>
        /// Called to convert a value to a string.
        /// </summary>
        /// <param name="field">The field being serialized.</param>
        /// <param name="value">The actual value to convert into a string.</param>
        /// <returns>A string representation of the field.</returns>
        string FieldToString(FieldInfo field, object value);

        /// <summary>
        /// Called to convert a string into the correct value.
        /// </summary>
        /// <param name="field">The field being deserialized.</param>
        /// <param name="value">The actual value parsed.</param>
        /// <returns>An object representing the parsed field.</returns>
        object ParseField(FieldInfo field, string value);
    }
}
