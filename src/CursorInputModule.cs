/*
 * Custom UI input module that drives pointer events from BurlyCursor.InputPosition and the
 * Interact button instead of the mouse. Each Process pass reuses pointer 0, raycasts at the cursor
 * and lets the base class handle movement. It then either sends a click when Interact is released,
 * or tracks hover by sending exit to the previously hovered object and enter to the new one.
 * lastSelectedObject is the hover state carried between passes.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CursorInputModule : PointerInputModule {
    [SerializeField]
    EventSystem eventSystem;

    [SerializeField]
    StandaloneInputModule standaloneInputModule;

    PointerEventData pointer;

    GameObject lastSelectedObject;

    protected override void Awake() {
        // The standalone module is turned off first so it does not also process input alongside
        // this one.
        standaloneInputModule.enabled = false;
        enabled = true;

        base.Awake();
    }

    public override void Process() {
        // Always have a pointer. Retrieve it here to prevent reallocation every Process loop.
        GetPointerData(0, out pointer, true);

        pointer.position = BurlyCursor.InputPosition;
        pointer.pressPosition = pointer.position;

        // Check for the hit objects.
        eventSystem.RaycastAll(pointer, m_RaycastResultCache);
        // FindFirstRaycast returns the first result with a GameObject, or an invalid result when
        // nothing is hit, which the isValid check below relies on.
        var firstRaycast = FindFirstRaycast(m_RaycastResultCache);
        pointer.pointerCurrentRaycast = firstRaycast;

        // Move the cursor.
        ProcessMove(pointer);

        // Clicks fire on release only; no pointer-down or pointer-up events are sent, just
        // pointerClick up the hit object's hierarchy.
        if (Input.GetButtonUp("Interact")) {
            pointer.pressPosition = BurlyCursor.InputPosition;
            pointer.clickTime = Time.unscaledTime;
            pointer.pointerPressRaycast = firstRaycast;

            // Send a Click event.
            pointer.clickCount = 1;
            pointer.eligibleForClick = true;
            if (m_RaycastResultCache.Count > 0) {
                pointer.selectedObject = firstRaycast.gameObject;
                pointer.pointerPress = ExecuteEvents.ExecuteHierarchy(firstRaycast.gameObject, pointer, ExecuteEvents.pointerClickHandler);
                pointer.rawPointerPress = firstRaycast.gameObject;
            }
            // Simulate a pointer exit.
            else {
                // When a release happens over nothing, all press and hover state is cleared after
                // exit is sent to the last hovered object.
                ExecuteEvents.ExecuteHierarchy(lastSelectedObject, pointer, ExecuteEvents.pointerExitHandler);
                lastSelectedObject = null;
                pointer.selectedObject = null;
                pointer.pointerPress = null;
                pointer.rawPointerPress = null;
            }
        }
        else {
            if (firstRaycast.isValid) {
                // Enter is sent only when the top hit changes, so resting over one object produces
                // a single enter, not one per frame.
                if (firstRaycast.gameObject != lastSelectedObject) {
                    if (lastSelectedObject != null) {
                        ExecuteEvents.ExecuteHierarchy(lastSelectedObject, pointer, ExecuteEvents.pointerExitHandler);
                    }

                    pointer.selectedObject = firstRaycast.gameObject;
                    lastSelectedObject = firstRaycast.gameObject;
                    ExecuteEvents.ExecuteHierarchy(lastSelectedObject, pointer, ExecuteEvents.pointerEnterHandler);
                }
            }
            else {
                if (lastSelectedObject != null) {
                    ExecuteEvents.ExecuteHierarchy(lastSelectedObject, pointer, ExecuteEvents.pointerExitHandler);
                    lastSelectedObject = null;
                }

                // Leaving every object also resets the click state.
                pointer.clickCount = 0;
                pointer.eligibleForClick = false;
                pointer.pointerPress = null;
                pointer.rawPointerPress = null;
            }
        }
    }
}
