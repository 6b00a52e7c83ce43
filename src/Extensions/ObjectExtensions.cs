/*
 * Gives a null test whose true result tells the compiler that the value is not null.
 */
using System.Diagnostics.CodeAnalysis;

namespace CMS.Plugin.WareCmsUtilityApi.Extensions;

public static class ObjectExtensions
{
    public static bool IsNotNull([NotNullWhen(true)] this object? value) => value != null;
}
