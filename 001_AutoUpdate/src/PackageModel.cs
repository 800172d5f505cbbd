/*
 * Update package metadata, read from the remote package.json and stored in packageinfo.json.
 */
namespace AutoUpdate;

public class PackageModel
{
	public string Version { get; set; }
	public bool IsForce { get; set; }
	public string Url { get; set; }
	public string Content { get; set; }
}
