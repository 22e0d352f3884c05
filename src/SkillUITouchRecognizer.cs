/*
 * Recognizes a touch that starts near the player's on-screen position, is held still until a timer
 * fills, and is then slid outward to choose a direction. touchesBegan accepts a touch inside the
 * inner radius, moves to Began and starts BeginTriggerTimer on TouchKit's instance. That timer
 * raises triggering progress, then sets triggered once the delta reaches 1. Before that, drifting
 * past the hold threshold cancels the gesture and passes the touches to the game's touch manager.
 * After it, moves and the release read slideDirection from the ring between outerRadius and
 * maxRadius. All radii scale with screen width on every read.
 */
using System;
using System.Collections;
using UnityEngine;

using Prime31.TouchKit;


public class SkillUITouchRecognizer : SkillUIGestureRecognizer
{

	// 작동에 필요한 요소들 설정
	Vector2 _designSize;

	float _innerRadius;
	float _outerRadius;
	float _maxRadius;

	// 화면 비율에 따라 책정됨
	float _scalingFactor;
	/// <summary>
	/// Ratio of screen width to design width, times the game's UI scale and 1.25; e.g. a 1920 px
	/// screen with a 1280 design width and uiScale 1 gives 1.5 * 1.25 = 1.875.
	/// </summary>
	float scalingFactor {
		get {
			return (float)UnityEngine.Screen.width / _designSize.x * Game.instance.uiScale * 1.25f;
		}
	}

	float innerRadius {
		get {
			return _innerRadius * scalingFactor;
		}
	}

	float outerRadius {
		get {
			return _outerRadius * scalingFactor;
		}
	}

	float maxRadius {
		get {
			return _maxRadius * scalingFactor;
		}
	}

	// UI 스케일에 따른 후검
	float _uiScaling;

	// 트리거 작동 소요시간
	float _triggerTime;
	float triggerTimeElapsed;
	float timeTriggerDelta;
	/// <summary>
	/// Fraction of the hold time completed, reaching 1 on trigger; written only after the first 0.1
	/// s of a hold.
	/// </summary>
	public float triggerDelta {
		get {
			return timeTriggerDelta;
		}
	}

	float _holdThreshold;
	float holdThreshold {
		get {
			return _holdThreshold * scalingFactor;
		}
	}

	/// <summary>
	/// Decides whether moves steer a slide or abort the gesture, and whether release hands the
	/// touch to touchManager.
	/// </summary>
	bool triggered;


	public SkillUITouchRecognizer (Vector2 designSize, float holdThreshold, float triggerTime, float innerRadius, float outerRadius, float maxRadius)
	{
		_designSize = designSize;
		_holdThreshold = holdThreshold;
		_triggerTime = triggerTime;
		_innerRadius = innerRadius;
		_outerRadius = outerRadius;
		_maxRadius = maxRadius;
		this.zIndex = 1;
	}
	
	// 이벤트 정의
	public event Action<SkillUITouchRecognizer> gestureBeganEvent;
	public event Action<SkillUITouchRecognizer> gestureEndedEvent;
	public event Action<SkillUITouchRecognizer> gestureTriggeringEvent;
	public event Action<SkillUITouchRecognizer> gestureTriggeredEvent;
	public event Action<SkillUITouchRecognizer> gestureRecognizedEvent;
	public event Action<SkillUITouchRecognizer> gestureCompleteEvent;
	public event Action<SkillUITouchRecognizer> gestureCancelledEvent;
	Coroutine triggerCoroutine;

	public SkillUIGestureRecognizer.SlideDirections slideDirection {
		get; private set;
	}
	Vector2 whereTouchBegan;
	float whenTouchBegan;


	protected override void fireRecognizedEvent ()
	{
		
	}


	/// <summary>
	/// Only Began-phase touches are tracked, and only touches[0] is tested against the inner
	/// circle; returning true claims the touch, while a pause or a pointer over UI rejects it.
	/// </summary>
	protected override bool touchesBegan (System.Collections.Generic.List<TKTouch> touches)
	{
		if ( Game.instance.gameData.system.IsPaused.Value ) return false;
		if ( EventSystemUtils.IsPointerOverUIObject () ) return false;

		if (state == TKGestureRecognizerState.Possible) {
			for (int i = 0; i < touches.Count; i++) {
				if (touches[i].phase == TouchPhase.Began) {
					this._trackingTouches.Add(touches[i]);
				}
			}
			if (this._trackingTouches.Count > 0) {
				// 현재 플레이어 중심에서 일정 범위 내에 있을 때만 OK
				if ( SkillUIGestureRecognizer.IsInsideCircle (touches[0].position, GetPlayerCenter(), innerRadius)) {
					state = TKGestureRecognizerState.Began;
					triggered = false;
					whereTouchBegan = touches[0].position;
					whenTouchBegan = Time.time;
					slideDirection = SkillUIGestureRecognizer.SlideDirections.None;

					if (gestureBeganEvent != null) gestureBeganEvent (this);

					// 이전이랑 타이머 코루틴 있으면 제거
					if ( triggerCoroutine != null ) TouchKit.instance.StopCoroutine ( triggerCoroutine );
				
					// 새로 코루틴 시작
					triggerCoroutine = TouchKit.instance.StartCoroutine ( BeginTriggerTimer() );
					return true;
				}
			}
		}
		return false;
	}

	protected override void touchesMoved (System.Collections.Generic.List<TKTouch> touches)
	{
		// Ended는 누르고 바로 뗼 때 JoyStick 작동을 막기 위함
		if (state == TKGestureRecognizerState.Began || state == TKGestureRecognizerState.Changed) {

			TKTouch touch = touches[0];
			Vector2 playerCenter = this.GetPlayerCenter();

			// Once triggered, slideDirection is None unless the touch lies past outerRadius but
			// within maxRadius.
			if ( triggered ) {
				state = TKGestureRecognizerState.Changed;

				this.slideDirection = SkillUIGestureRecognizer.SlideDirections.None;

				if (SkillUIGestureRecognizer.IsOutsideCircle (touch.position, playerCenter, outerRadius)
					&& SkillUIGestureRecognizer.IsInsideCircle (touch.position, playerCenter, maxRadius)) {
					
					this.slideDirection = SkillUIGestureRecognizer.GetSlideDirection(playerCenter, touch.position);
				}

				if (gestureRecognizedEvent != null) gestureRecognizedEvent(this);	
			}


			// An untriggered touch that drifts beyond the hold threshold becomes ordinary input:
			// cancelled and ended fire, touchManager receives the touches, and the state becomes
			// FailedOrEnded.
			if ( ! triggered ) {
				if ( ! this.IsWithinHoldThreshold (touch.position) ) {
					if (gestureCancelledEvent != null) gestureCancelledEvent(this);
					Game.instance.touchManager.TouchesBegan(touches);

					if (gestureEndedEvent != null) gestureEndedEvent(this);
					state = TKGestureRecognizerState.FailedOrEnded;
				}
			}
		}
	}


	/// <summary>
	/// Runs in any state, but only Changed, reached by a move after triggering, can complete; a
	/// touch that triggered and never moved is still in Began and ends without completing.
	/// </summary>
	protected override void touchesEnded (System.Collections.Generic.List<TKTouch> touches)
	{
		if (state == TKGestureRecognizerState.Changed) {

			TKTouch touch = touches[0];
			Vector2 playerCenter = this.GetPlayerCenter();

			if (SkillUIGestureRecognizer.IsOutsideCircle (touch.position, playerCenter, outerRadius)
				&& SkillUIGestureRecognizer.IsInsideCircle (touch.position, playerCenter, maxRadius)
				&& gestureCompleteEvent != null) {
					
					this.slideDirection = SkillUIGestureRecognizer.GetSlideDirection(playerCenter, touch.position);
					
					gestureCompleteEvent(this);	
				}
		}

		if ( triggered && gestureCancelledEvent != null ) {
			gestureCancelledEvent(this);
		}
		
		// An untriggered release, such as a quick tap, is handed to touchManager as fresh input.
		if ( ! triggered ) {
			Game.instance.touchManager.TouchesBegan(touches);	
		}
		
		// Ended must be fired after cancelled, otherwise move isn't properly halted
		if (gestureEndedEvent != null) gestureEndedEvent(this);
		state = TKGestureRecognizerState.FailedOrEnded;
	}

	/// <summary>
	/// touchesBegan accepts touches only from Possible.
	/// </summary>
	public void Reset() {
		state = TKGestureRecognizerState.Possible;
	}

	/// <summary>
	/// The player's world position is projected to screen and raised by 30 scaled units, e.g. about
	/// 56 px at a factor of 1.875; the implicit Vector2 conversion drops z.
	/// </summary>
	Vector2 GetPlayerCenter() {
		Vector3 center = Game.instance.worldCamera.WorldToScreenPoint(Game.instance.gameData.player.worldmap.position.Value);
		center.y += 30 * scalingFactor;
		return center;
	}


	/// <summary>
	/// Inclusive: a distance exactly equal to the threshold still counts as held.
	/// </summary>
	bool IsWithinHoldThreshold ( Vector2 whereTouchIs ) {

		float distanceMoved = Vector2.Distance(whereTouchBegan, whereTouchIs);

		if ( distanceMoved > holdThreshold ) return false;

		return true;
	}


	/// <summary>
	/// Skips the first 0.1 s, then delta = (elapsed - 0.1) / _triggerTime. With _triggerTime 0.5,
	/// the delta is 0.5 at 0.35 s (triggering event) and 1 at 0.6 s (triggered, loop exits). If
	/// _triggerTime is 0, float division gives infinity and the timer triggers as soon as 0.1 s has
	/// passed.
	/// </summary>
	IEnumerator BeginTriggerTimer () {
		triggerTimeElapsed = 0;

		while ( ( state == TKGestureRecognizerState.Began ||
			state == TKGestureRecognizerState.Changed )
			&& ! triggered ) {
			this.triggerTimeElapsed += Time.deltaTime;

			if ( triggerTimeElapsed > 0.1f ) {
				this.timeTriggerDelta = (triggerTimeElapsed-0.1f) / _triggerTime;
			
				if ( this.timeTriggerDelta >= 1.0f ) {
					triggered = true;

					if (gestureTriggeredEvent != null) gestureTriggeredEvent (this);
				} else {
					if (gestureTriggeringEvent != null) gestureTriggeringEvent (this);
				}	
			}

			yield return new WaitForEndOfFrame();
		}
	}
}
