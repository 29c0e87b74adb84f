/*
 * Shows a pooled text label that rises, fades and then returns itself to the ObjectPool. Awake
 * caches the colours, Initialize resets the label for each reuse, and Update animates it.
 */
using UnityEngine;
using TMPro;

public class FloatingText : PoolableObject {

    public TextMeshPro text;

    Vector3 textTargetPos;

    Color normalColor;
    Color noAlphaColor;

    float timePassed;

    void Awake () {
        normalColor = text.color;
        noAlphaColor = text.color;
        noAlphaColor.a = 0;
    }
    
    public void Initialize (string message) {

        text.text = message;
        text.color = normalColor;
        text.transform.localPosition = Vector3.zero;
        // The target is 0.5 units above the start. Lerping by deltaTime times 2.5 each frame eases
        // toward it without reaching it exactly.
        textTargetPos = text.transform.localPosition + new Vector3(0, 0.5f, 0);
        timePassed = 0;
    }

	// Update is called once per frame
	void Update () {
        timePassed += Time.deltaTime;
        text.transform.localPosition = Vector3.Lerp(text.transform.localPosition, textTargetPos, Time.deltaTime * 2.5f);
        

        // Fading starts after 0.3 seconds, and the label despawns after 3 seconds.
        if(timePassed > 0.3f)
        {
            text.color = Color.Lerp(text.color, noAlphaColor, Time.deltaTime * 4);
        }

        if(timePassed > 3)
        {
            ObjectPool.Instance().Despawn(transform);
        }
	}
}
