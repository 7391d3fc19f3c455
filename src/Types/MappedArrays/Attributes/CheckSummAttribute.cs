namespace Ru.RenleRen.Types.MappedArrays.Attributes;

/// <summary>
/// Флаг контрольной суммы: сумма слов от начала структуры до этого места равна следующему слову
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class CheckSummAttribute : Attribute
{
}
