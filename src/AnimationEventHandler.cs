using UnityEngine;

// animation event handler
// responsible for handling custom events fired from animation controller and playing them in game
public class AnimationEventHandler : MonoBehaviour 
{
  // cached water mask for use with dust vfx trail
  private int mWaterLayerMask;

  private ICombatEntity owner;

  const string sfx_footstep = "sfx_footstep";
  const string sfx_water_splash = "sfx_water_splash";
  const string sfx_roll = "sfx_roll";
  const string sfx_slash = "sfx_slash";

  // lifecycle / init hook
  void Awake() 
  {
    mWaterLayerMask = LayerMask.GetMask("Water");
    // The owner is found on a parent object, so this handler can sit on a child renderer or
    // animator.
    owner = GetComponentInParent<ICombatEntity>();
  }

  // dispatch event to camera
  public void CameraShake(string strength) 
  {
    Game.gameStream.Publish(new GBCameraEvent() 
    {
      type = GBCameraEvent.EventType.Shake,
      info = new GBCameraEvent.EventInfo()
      {
        strength = strength
      }
    });
  }

  /// <summary>
  /// Animation events call these methods by name, so renaming one silently breaks the clips that
  /// reference it.
  /// </summary>
  public void PlaySound(string id) 
  {
    Game.instance.audioManager.PlayEffect(id);
  }

  public void PlayChime(string id)
  {
    Game.instance.audioManager.PlayChime(id);
  }

  // spawn dust or water splash
  public void Footstep() 
  {
    if(owner == Game.instance.player)
    {
      // This tests the player's stored world position, which is only correct because the owner was
      // checked to be the player.
      if(Physics2D.OverlapPoint(Game.instance.gameData.player.worldmap.position.Value, mWaterLayerMask)) 
      {
        VFXSystem.current.PlayTrail(VFXSystem.VFXTrail.WaterSplash, Game.instance.player);
        Game.instance.audioManager.PlayEffect(sfx_water_splash);
      } 
      else 
      {
        VFXSystem.current.PlayTrail(VFXSystem.VFXTrail.Dust, Game.instance.player);
        Game.instance.audioManager.PlayEffect(sfx_footstep);
      }
    }    
  }

  // play roll sound
  public void Roll() 
  {
    Game.instance.audioManager.PlayEffect(sfx_roll);
  }

  public void Slash() 
  {
    Game.instance.audioManager.PlayEffect(sfx_slash);
  }

  public void Takeoff() 
  {

  }

  public void Land() 
  {
    // Landing reuses the roll sound.
    Game.instance.audioManager.PlayEffect(sfx_roll);
  }
}
