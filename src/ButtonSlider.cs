/*
 * Turns hovering into a click. While the pointer is over the button, time grows by the frame time
 * and is shown on the slider; on reaching maxValue, the Button's onClick is invoked and the
 * counter is reset. After the pointer leaves, the slider drains back to minValue at the same rate.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ButtonSlider : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{ 
    public Slider slider;

    private float time;

    private bool enter;

    private void Start()
    {
        time = 0;
    }

    private void Update()

    {
        if (enter == true)
        {
            // For example, with maxValue 2 about two seconds of hover fires the click, and leaving
            // after one second drains back in about one.
            if (time < slider.maxValue)
            {
                time += Time.deltaTime;
                slider.value = time;
            }
            //Если слайдер заполнится
            else
            {
                GetComponent<Button>().onClick.Invoke();//имитируем нажатие
                slider.value = slider.minValue;//сбрасываем счётчик времени
                time = 0;
                enter = false;

            }
        }

        //если не наведено на кнопку
        else
        {
            if (time > slider.minValue)
            {
                time = time - Time.deltaTime;
                slider.value = time;
            }

            else
            {
                time = slider.minValue;
                slider.value = slider.minValue;
            }
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        enter = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        enter = false;
    }
}
