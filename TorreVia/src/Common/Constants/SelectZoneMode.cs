namespace TorreVia.Common.Constants
{
  /// <summary>
  /// Purpose of a zone selection: copying a schedule, moving appliances, deleting a zone or adding
  /// an appliance.
  /// </summary>
  public enum SelectZoneMode
  {
    CopyScheduleTo,
    MoveSingleAppliance,
    MoveMultipleAppliances,
    DeleteZone,
    AddAppliance
  }

}
