using System.IO;
using System.Text.Json;

/// <summary>
/// Saves one object's public fields as JSON in its own file; a missing or empty file loads as null.
/// </summary>
public class FilePersistence<T> where T : class {

	static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

	readonly string path;

	public FilePersistence(string directory, string filename) {
		path = Path.Combine(directory, filename);
	}

	public T Load() {
		if (!File.Exists(path)) {
			return null;
		}
		var json = File.ReadAllText(path);
		if (string.IsNullOrWhiteSpace(json)) {
			return null;
		}
		return JsonSerializer.Deserialize<T>(json, options);
	}

	public void Save(T value) {
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllText(path, JsonSerializer.Serialize(value, options));
	}

}
