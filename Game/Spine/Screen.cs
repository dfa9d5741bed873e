/*
 * A screen shows and hides by activating its game object; HomeScreen also registers itself as
 * instance in Awake.
 */
namespace Spine {
public class Screen : BaseClass {
    public virtual void Show() {
        gc.SetActive(true);
    }

    public void Hide() {
        gc.SetActive(false);
    }
}

public class HomeScreen : Screen {
    public static HomeScreen instance;
    public MissionBox missionBox;

    void Awake() {
        instance = this;
    }
}
}
