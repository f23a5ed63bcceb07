/*
 * Holds a message key string; On is an alias with the same value.
 */
namespace MViewer.Устройства.Models;

public class MessageContracts
{
	public const string OnSettingsChanged = "OnSettingsChanged";
	public const string On = OnSettingsChanged;
}
