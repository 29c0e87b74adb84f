using DG.Tweening;
using TMPro;
using UnityEngine;

/// <summary>
/// Pops a message up over duration seconds, holds it a second, then hides.
/// </summary>
public class PopupText : MonoBehaviour {
    public TextMeshProUGUI text;

    float hideIn;

    public void Initialize(string message, float duration) {
        text.text = message;
        hideIn = duration + 1f;
        gameObject.SetActive(true);
        transform.DOKill();
        transform.localScale = Vector3.zero;
        transform.DOScale(Vector3.one, duration);
    }

    void Update() {
        hideIn -= Time.deltaTime;
        if(hideIn <= 0f) {
            gameObject.SetActive(false);
        }
    }
}
