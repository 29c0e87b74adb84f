/*
 * Records the image's resting position, rotation and scale in Awake, then loops an endless bob: it
 * shifts 20 left, tilts 6 degrees and grows 10%, then starts returning to rest at 1 s.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class GameOverImage : MonoBehaviour {
    public Image gameOverImage;

    Vector2 gameOverImagePos;
    Vector3 gameOverImageRot;
    Vector3 gameOverImageScale;
    
    public void Awake() {
        gameOverImagePos = gameOverImage.transform.localPosition;
        gameOverImageRot = gameOverImage.transform.localEulerAngles;
        gameOverImageScale = gameOverImage.transform.localScale;

        Sequence seq = DOTween.Sequence();
        seq.Insert(0f, gameOverImage.transform.DOLocalMoveX(gameOverImagePos.x - 20f, 0.7f));
        seq.Insert(1f, gameOverImage.transform.DOLocalMoveX(gameOverImagePos.x, 0.7f));

        seq.Insert(0f, gameOverImage.transform.DOLocalRotate(gameOverImageRot + new Vector3(0f, 0f, 6f), 0.5f));
        seq.Insert(1f, gameOverImage.transform.DOLocalRotate(gameOverImageRot, 0.5f));

        seq.Insert(0f, gameOverImage.transform.DOScale(gameOverImageScale * 1.1f, 0.6f));
        seq.Insert(1f, gameOverImage.transform.DOScale(gameOverImageScale, 0.6f));

        // A loop count of -1 repeats forever; each cycle lasts 1.7 s, ending when the slide back
        // finishes.
        seq.SetLoops(-1);
    }   
}
