namespace UI
{
    /// <summary>
    /// The waiting cover: shown while the game scene loads and while the shop fetches its packages.
    /// </summary>
    public class WaitScreen : MonoBehaviourSingleton<WaitScreen>
    {
        public void Active()
        {
            gameObject.SetActive(true);
        }

        public void Deactive()
        {
            gameObject.SetActive(false);
        }
    }
}
