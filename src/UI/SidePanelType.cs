/*
 * Two side panel kinds, Online and Installed.
 */
namespace Commands.UI
{
  enum SidePanelType
  {
    Online,
    Installed
  }
}
