using Eto.Drawing;
using Eto.Forms;

/// <summary>
/// One package row of the package grids: icon, name with version and the short description, bound
/// to the row's PackageInfo.
/// </summary>
internal class CustomGridCellPackageStack : TableLayout
{
    public CustomGridCellPackageStack()
    {
        Padding = 4;
        Spacing = new Size(6, 2);

        var icon = new ImageView { Size = new Size(32, 32) };
        icon.BindDataContext((ImageView c) => c.Image, (PackageInfo m) => m.Icon);

        var name = new Label();
        name.BindDataContext((Label c) => c.Text, (PackageInfo m) => m.Name);

        var version = new Label();
        version.BindDataContext((Label c) => c.Text, (PackageInfo m) => m.Version);
        version.BindDataContext((Label c) => c.TextColor, (PackageInfo m) => m.VersionUpdateColor);

        var description = new Label { Wrap = WrapMode.Word };
        description.BindDataContext((Label c) => c.Text, (PackageInfo m) => m.TruncatedDescription);

        Rows.Add(new TableRow(new TableCell(icon), new TableCell(new TableLayout(new TableRow(name, version), new TableRow(description)), true)));
    }
}

/// <summary>
/// A thin horizontal line between sections of a panel.
/// </summary>
internal class Divider : Drawable
{
    public Divider()
    {
        Height = 1;
        BackgroundColor = SystemColors.ControlText;
    }
}
