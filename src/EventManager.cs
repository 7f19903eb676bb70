using UnityEngine;
using UnityEngine.Events;


// Класс описывает события, которые могут произойти в игре, и методы для их вызова.
public class EventManager : MonoBehaviour
{
    /// <summary>
    /// Listeners subscribe from outside, for example Gameboard to perfomanceChanged, and these
    /// methods only invoke them.
    /// </summary>
    public UnityEvent orientationChanged = new UnityEvent();
    public UnityEvent rulesChanged = new UnityEvent();
    public UnityEvent rulesDeactivated = new UnityEvent();
    public UnityEvent rulesClosedAndChanged = new UnityEvent();
    public UnityEvent perfomanceChanged = new UnityEvent();

    // Вызывается при поворации экрана.
    public void OrientationChanged()
    {
        // Вызываются методы зарегистрированные ранее например из gameManager.
        orientationChanged.Invoke();
    }

    // Вызывается при изменении правил.
    public void OnRulesChanged()
    {
        rulesChanged.Invoke();
    }

    // Вызывается при закрытии правил.
    public void OnRulesDeactivated()
    {
        rulesDeactivated.Invoke();
    }


    /*
     * Вызывается при закрытии панели правил, в случае изменения их размера.
     */
    public void RulesClosedAndChanged()
    {
        // Raised separately from rulesDeactivated so listeners can react only when closing the
        // rules also changed their size.
        rulesClosedAndChanged.Invoke();
    }

    // Вызывается при смене режима в настройках.
    public void PerfomanceChanged()
    {
        perfomanceChanged.Invoke();
    }
}
