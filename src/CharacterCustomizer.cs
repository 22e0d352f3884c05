/*
 * Lets UI buttons swap head, body and weapon pieces on a single shared skeleton. Awake maps each
 * Transform under m_BaseBody by name and rebinds each part's SkinnedMeshRenderers to those bones.
 * It then moves the renderers under the base body and disables them. After that, a piece is shown
 * or hidden by enabling its renderers rather than activating its GameObject. Each part list has a
 * current index that the left and right buttons step through, wrapping at both ends.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CharacterCustomizer : MonoBehaviour
{
	/// <summary>
	/// The values index m_PartChoosers, so that array needs at least three entries, each with
	/// children named "LButton" and "RButton" that carry a Button.
	/// </summary>
	public enum PartType : int
	{
		Head = 0,
		Body,
		Weapon,

		Max,
	}

	[SerializeField]
	private GameObject m_BaseHead;

	[SerializeField]
	private GameObject m_BaseBody;

	[SerializeField]
	private RectTransform[] m_PartChoosers;

	[SerializeField]
	private GameObject[] m_HeadParts;

	[SerializeField]
	private GameObject[] m_BodyParts;

	[SerializeField]
	private GameObject[] m_WeaponParts;

	/// <summary>
	/// Bone names under m_BaseBody must be unique, because Dictionary.Add throws on a repeated key
	/// and would stop Initialize.
	/// </summary>
	private Dictionary<string, Transform> m_BoneMap = new Dictionary<string, Transform>(); // name : transform
	/// <summary>
	/// The key is the part GameObject's instance id, so SetRenderersEnabledInPart can find a part's
	/// renderers from the part alone.
	/// </summary>
	private Dictionary<int, List<SkinnedMeshRenderer>> m_SkinMap = new Dictionary<int, List<SkinnedMeshRenderer>>(); // part instance id : list<renderer>

	private int m_currentHeadIndex;
	private int m_currentBodyIndex;
	private int m_currentWeaponIndex;

	private void Awake()
	{
		Initialize();
	}

	private void Initialize()
	{
		Transform[] bodyBones = m_BaseBody.GetComponentsInChildren<Transform>();
		foreach (var bone in bodyBones)
		{
			m_BoneMap.Add(bone.name, bone);
		}

		foreach (var head in m_HeadParts)
		{
			if (null == head)
				continue;

			// The part is activated for the call because GetComponentsInChildren without
			// includeInactive skips inactive objects. It is deactivated again right afterwards.
			head.SetActive(true);
			InitializePart(head);
			head.SetActive(false);
		}

		foreach (var body in m_BodyParts)
		{
			if (null == body)
				continue;

			body.SetActive(true);
			InitializePart(body);
			body.SetActive(false);
		}

		foreach (var wep in m_WeaponParts)
		{
			if (null == wep)
				continue;

			wep.SetActive(true);
			InitializePart(wep);
			wep.SetActive(false);
		}

		foreach (var kvp in m_SkinMap)
		{
			var renderers = kvp.Value;
			foreach (var renderer in renderers)
			{
				// Moving the renderers under the active base body makes their visibility depend
				// only on renderer.enabled, not on whether the part objects are active.
				renderer.transform.SetParent(m_BaseBody.transform);
			}
		}

		// Element 0 of the head and body arrays must be non-null. The indices start at 0 to match
		// these pieces. No weapon renderer is enabled here, even though the weapon index is also
		// 0.
		m_HeadParts[0].SetActive(true);
		m_BodyParts[0].SetActive(true);

		SetRenderersEnabledInPart(m_HeadParts[0], true);
		SetRenderersEnabledInPart(m_BodyParts[0], true);

		Animator animator = m_BaseBody.GetComponent<Animator>();
		// m_BaseBody must carry an Animator with an "Idle" state.
		animator.Play("Idle");

		m_PartChoosers[(int)PartType.Head].Find("LButton").GetComponent<Button>().onClick.AddListener(() => OnHeadButtonClick(-1));
		m_PartChoosers[(int)PartType.Head].Find("RButton").GetComponent<Button>().onClick.AddListener(() => OnHeadButtonClick(1));

		m_PartChoosers[(int)PartType.Body].Find("LButton").GetComponent<Button>().onClick.AddListener(() => OnBodyButtonClick(-1));
		m_PartChoosers[(int)PartType.Body].Find("RButton").GetComponent<Button>().onClick.AddListener(() => OnBodyButtonClick(1));

		m_PartChoosers[(int)PartType.Weapon].Find("LButton").GetComponent<Button>().onClick.AddListener(() => OnWeaponButtonClick(-1));
		m_PartChoosers[(int)PartType.Weapon].Find("RButton").GetComponent<Button>().onClick.AddListener(() => OnWeaponButtonClick(1));
	}

	private void InitializePart(GameObject part)
	{
		SkinnedMeshRenderer[] meshRenderers = part.GetComponentsInChildren<SkinnedMeshRenderer>();

		List<SkinnedMeshRenderer> renderers = null;
		if (!m_SkinMap.TryGetValue(part.GetInstanceID(), out renderers))
		{
			renderers = new List<SkinnedMeshRenderer>();
			m_SkinMap.Add(part.GetInstanceID(), renderers);
		}

		foreach (var meshRenderer in meshRenderers)
		{
			// change bone of render;

			List<Transform> list = new List<Transform>();

			// Each bone is replaced by the base-body bone with the same name. Bones with no match
			// keep their original transform and log a warning, so the bone array keeps its length
			// and order.
			foreach (var bone in meshRenderer.bones)
			{
				Transform t = null;

				if (!m_BoneMap.TryGetValue(bone.name, out t))
				{
					Debug.LogWarning("Missing bone = " + bone.name);
					list.Add(bone);
					continue;
				}

				list.Add(t);
			}

			// A renderer with no bones keeps its array unchanged.
			if (0 < list.Count)
			{
				meshRenderer.bones = list.ToArray();
			}

			// Every renderer starts hidden; Initialize and Toggle enable the ones for the chosen
			// piece.
			meshRenderer.enabled = false;
			renderers.Add(meshRenderer);
		}
	}

	private void SetRenderersEnabledInPart(GameObject part, bool value)
	{
		List<SkinnedMeshRenderer> renderers = null;

		// A part never passed to InitializePart has no entry, so nothing happens.
		if (m_SkinMap.TryGetValue(part.GetInstanceID(), out renderers))
		{
			foreach (var item in renderers)
			{
				item.enabled = value;
			}
		}
	}

	private void Toggle(GameObject[] parts, ref int index, int dir)
	{
		int count = parts.Length;
		// Adding count keeps the sum non-negative for dir = -1. With count 4: index 0 and dir -1
		// give 3, and index 3 and dir 1 give 0. An empty array makes the modulo divide by zero.
		index = (index + count + dir) % count;

		foreach (var item in parts)
		{
			if (null == item)
				continue;

			// This compares references, so if parts[index] is null every piece in the list is
			// hidden.
			bool value = item == parts[index];

			SetRenderersEnabledInPart(item, value);
		}
	}

	public void OnHeadButtonClick(int dir)
	{
		Toggle(m_HeadParts, ref m_currentHeadIndex, dir);
	}

	public void OnBodyButtonClick(int dir)
	{
		Toggle(m_BodyParts, ref m_currentBodyIndex, dir);
	}

	public void OnWeaponButtonClick(int dir)
	{
		Toggle(m_WeaponParts, ref m_currentWeaponIndex, dir);
	}

	private void OnDrawGizmos()
	{
	}
}
