/// <summary>
/// Converts a DateTime to universal or local time; if the conversion throws, the exception is
/// swallowed and the input comes back unchanged.
/// </summary>
public sealed class DateTimeConverter {
	public DateTimeConverter() {
	}
	public static System.DateTime ToUniversalSafe(System.DateTime value){
		try {
			value=value.ToUniversalTime();
		}
		catch {
		}
		return value;
	}
	public static System.DateTime ToLocalSafe(System.DateTime value){
		try {
			value=value.ToLocalTime();
		}
		catch {
		}
		return value;
	}
}
