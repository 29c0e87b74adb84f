using UnityEngine;

public class UIManager : MonoBehaviour {
    /// <summary>
    /// Holds the GameOverImage.
    /// </summary>
    public UIPanel gameOverPanel;
    public GameManager gameManager;

    static UIManager instance;

    public static UIManager Instance() {
        return instance;
    }

    void Awake() {
        instance = this;
    }

    /// <summary>
    /// Shows the game-over panel and keeps the score when it beats the best.
    /// </summary>
    public void GameEnded() {
        gameOverPanel.gameObject.SetActive(true);
        if(gameManager.score > PlayerData.Instance().BestScore) {
            PlayerData.Instance().BestScore = gameManager.score;
        }
    }
}
