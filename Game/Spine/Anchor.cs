using UnityEngine;

namespace Spine {
/// <summary>
/// Keeps the object at a point of the screen, in viewport units (0,0 the bottom left).
/// </summary>
public class Anchor : BaseClass {
    public Vector2 point;

    public void LateUpdate() {
        Vector3 p = Camera.main.ViewportToWorldPoint(point);
        tc.position = new Vector3(p.x, p.y, tc.position.z);
    }
}

/// <summary>
/// Pages side by side, pageSize apart: dragged, they follow the pointer; let go, the nearest page
/// is the page, and they ease to it.
/// </summary>
public class PageScroller : BaseClass {
    public float pageSize = 6f;
    public int page;
    public float position;
    public bool scrolling;

    float grabX, grabPosition;

    void Update() {
        float pointer = Camera.main.ScreenToWorldPoint(Input.mousePosition).x;
        if (Input.GetMouseButtonDown(0)) {
            scrolling = true;
            grabX = pointer;
            grabPosition = position;
        }
        if (scrolling && Input.GetMouseButton(0)) {
            position = grabPosition + pointer - grabX;
        } else if (scrolling) {
            scrolling = false;
            int pages = 0;
            for (int i = 0; i < tc.childCount; i++) {
                if (tc.GetChild(i).gameObject.activeSelf) pages++;
            }
            page = (int)Mathf.Round(-position / pageSize);
            if (page > pages - 1) page = pages - 1;
            if (page < 0) page = 0;
        } else {
            position = Mathf.Lerp(position, -page * pageSize, BackBone.deltaTime * 10f);
        }
        tc.localPosition = new Vector3(position, tc.localPosition.y, tc.localPosition.z);
    }
}
}
