namespace Ru.RenleRen.Attributes.CommonAttributes
{
    /// <summary>
    /// Атрибут, имеющий имя
    /// </summary>
    public interface INameAttribute
    {
        /// <summary>
        /// Имя
        /// </summary>
        string Name { get; set; }
    }
}
