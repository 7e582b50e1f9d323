/*
 * Each Update, copies the position and/or rotation of a target transform. With MakeFollowPlayer
 * set, the target is replaced every frame by the GameManager's Hero.
 */
using UnityEngine;

public class MoveToTransform : MonoBehaviour
{
    public Transform Follow;
    public bool MakeFollowPlayer = false;
    public GameManager Game;
    public bool Position = true;
    public bool Rotation = true;

    #region Unity lifecycle
    public void Update()
    {
        if (MakeFollowPlayer)
        {
            // The scene search runs again each frame until a manager is found.
            if (Game == null)
                Game = FindObjectOfType<GameManager>();
            // Without a manager or a Hero, the previous Follow target stays in use.
            if (Game != null && Game.Hero != null)
                Follow = Game.Hero.transform;
        }

        if (Follow != null)
        {
            if (Position)
            {
                transform.position = Follow.position;
            }
            if (Rotation)
            {
                transform.rotation = Follow.rotation;
            }
        }
    }
   #endregion
}
