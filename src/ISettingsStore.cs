/// <summary>
/// Named setting access split into read and write interfaces; the Ex variants add an instance
/// argument, and DeleteSettings takes a startsWith string.
/// </summary>
public interface ISettingsReader
{
	object GetSetting(string name);
	object GetSetting(string name, object defaultValue);
	object GetSettingEx(string name, object instance);
	object GetSettingEx(string name, object instance, object defaultValue);
}

public interface ISettingsStore : ISettingsReader
{
	void SetSetting(string name, object value);
	void SetSettingEx(string name, object instance, object value);

	void DeleteSetting(string name);
	void DeleteSettings(string startsWith);
	void DeleteAll();
}
