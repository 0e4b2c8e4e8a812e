/*
 * Makes the input module's protected last-pointer-event lookup callable from outside.
 */
using UnityEngine.EventSystems;

public class StandaloneInputModuleCustom : StandaloneInputModule
{
	public PointerEventData GetLastPointerEventDataPublic(int id)
	{
		return GetLastPointerEventData(id);
	}
}
