/// <summary>
/// Plain data holder whose three string properties are mapped by Json.NET attributes to the JSON
/// keys FolderName, Name and UUID, with no validation; null is accepted.
/// </summary>
internal class FolderEntry {
	private string folderName;
	private string name;
	private string uuid;

	[Newtonsoft.Json.JsonPropertyAttribute("FolderName")]
	public string FolderName {
		get {
			return this.folderName;
		}
		set {
			this.folderName = value;
		}
	}
	[Newtonsoft.Json.JsonPropertyAttribute("Name")]
	public string Name {
		get {
			return this.name;
		}
		set {
			this.name = value;
		}
	}
	[Newtonsoft.Json.JsonPropertyAttribute("UUID")]
	public string Uuid {
		get {
			return this.uuid;
		}
		set {
			this.uuid = value;
		}
	}
}
