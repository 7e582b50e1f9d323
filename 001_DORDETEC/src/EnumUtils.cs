/*
 * Casts a defined int code to enum Ty; otherwise returns def.
 */
using System;

public static class EnumUtils
{
	public static Ty ConvertOrDefault<Ty>(
		int code,
		Ty def)
	{
		return Enum.IsDefined(typeof(Ty), code)
				? (Ty)(object)code
				: def;
	}
}
