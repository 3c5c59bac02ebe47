namespace Selrefen.Objects
{
    /// <summary>
    /// Specifies that the interface can ignore the deserialization of invalid fields
    /// from the file and can deserialize them themselves.
    /// </summary>
    public interface IDeserializeInvalidFields
    {
        /// <summary>
        /// When implemented, this method is called when the file being saved contains a field
        /// that doesn't exist in the actual object.  The object can the deserialize the data
        /// itself or ignore it (throw it away).
        /// </summary>
        /// <param name="fieldName">The name of the invalid field in the file.</param>
        /// <param name="value">The value of the field.</param>
        void DeserializeField(string fieldName, string value);
   }
}
