/*
 * Subclasses EventTrigger without adding members, so it behaves as EventTrigger.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class OnDragEvent : EventTrigger {
}
