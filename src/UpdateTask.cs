/// <summary>One step of an update: a file or folder to download, delete or update.</summary>
public class UpdateTask
{
    public enum Works { Download, Delete, Update }

    public Works Work;
    public string Path;
    public bool IsDirectory;

}
