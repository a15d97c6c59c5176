/*
 * Keeps this rect's width and/or height equal to a target's size plus an offset, checking the
 * target every frame and rebuilding the parent layout after each resize, in edit mode as well as
 * in play.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Sirenix.OdinInspector;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
[ExecuteInEditMode]
public class UIRelativeRect : UIBehaviour
{
	[SerializeField] [HideInInspector]
	private RectTransform target_;

	[ShowInInspector]
	public Vector2 offset;

	[ShowInInspector]
	public bool matchX;

	[ShowInInspector]
	public bool matchY;

	RectTransform self_;
	/// <summary>
	/// Target rect from the last check; Update resizes only when the current rect differs from it.
	/// </summary>
	Rect lastRect_;

	[ShowInInspector]
	public RectTransform Target
	{
		get
		{
			return target_;
		}

		set
		{
			if (target_ != value)
			{
				target_ = value;
				UpdateAnchors();
			}
		}
	}

	protected override void Awake()
	{
		self_ = GetComponent<RectTransform>();
	}

	[ShowInInspector]
	public void UpdateAnchors()
	{
		if (target_ == null)
		{
			return;
		}

		// With neither match flag set, no size changes, but the layout is still rebuilt.
		if (matchX)
		{
			self_.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, target_.rect.width + offset.x);
		}

		if (matchY)
		{
			self_.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, target_.rect.height + offset.y);
		}

		LayoutRebuilder.MarkLayoutForRebuild(self_);
		// Needs a parent RectTransform; the immediate rebuild lets siblings move within the same
		// frame.
		LayoutRebuilder.ForceRebuildLayoutImmediate(transform.parent.GetComponent<RectTransform>());
	}

	void Update()
	{
		if (target_ == null)
		{
			return;
		}

		if (target_.rect != lastRect_)
		{
			lastRect_ = target_.rect;
			UpdateAnchors();
		}
	}
}
