namespace RenleRen.Tests;

/// <summary>
/// The sample media in ../shared/samples beside the repository, and temporary copies of them
/// </summary>
public static class Samples
{
    /// <summary>
    /// Set on first use of Samples, so a missing RenleRen.slnx makes that first use fail with a
    /// type initialization error.
    /// </summary>
    public static readonly string Root = FindRoot();

    public static string Path(string name) => System.IO.Path.Combine(Root, "..", "shared", "samples", name);

    /// <summary>
    /// A new empty temporary folder
    /// </summary>
    public static string TempDir()
    {
        var dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "renleren-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>
    /// Copies a sample into a new temporary folder (the program writes its log beside the image)
    /// </summary>
    public static string Copy(string name)
    {
        // Each copy gets its own folder, so logs from different tests never mix.
        var dst = System.IO.Path.Combine(TempDir(), name);
        File.Copy(Path(name), dst);
        return dst;
    }

    /// <summary>
    /// Runs the program's start; returns the exit code and what it printed
    /// </summary>
    public static (int code, string output, string errors) Run(params string[] args)
    {
        var output = new StringWriter();
        var errors = new StringWriter();
        var code = Ru.RenleRen.Program.Run(args, output, errors);
        return (code, output.ToString(), errors.ToString());
    }

    private static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        // Walks up from the build output to the first folder holding RenleRen.slnx, giving null
        // once past the drive root.
        while (dir is not null && !File.Exists(System.IO.Path.Combine(dir.FullName, "RenleRen.slnx")))
            dir = dir.Parent;
        return dir?.FullName ?? throw new DirectoryNotFoundException("RenleRen.slnx not found");
    }
}
