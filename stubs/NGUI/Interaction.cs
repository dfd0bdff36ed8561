// Stand-in for NGUI 2.x interaction (UICamera, buttons, drag, input, slider, checkbox, popup list): acts on the messages NGUI sends (OnClick, OnPress, OnDrag, OnSelect).
using System.Collections.Generic;
using UnityEngine;

// NGUI's event camera; with no touches to read it only keeps the object under the pointer.
public class UICamera : MonoBehaviour
{
	public static GameObject hoveredObject;

	// A tap on a widget as NGUI delivers it (only tests and drivers call it): the widget is hovered, then clicked.
	public static void Click(GameObject go)
	{
		hoveredObject = go;
		go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
	}
}

// NGUI 2.x's button only tints; the click reaches a UIButtonMessage beside it.
public class UIButton : MonoBehaviour
{
}

public class UIButtonMessage : MonoBehaviour
{
	public GameObject target;
	public string functionName;

	// Sends functionName(this object) to the target, or to this object when none is set.
	void OnClick()
	{
		if (!string.IsNullOrEmpty(functionName))
			(target != null ? target : gameObject).SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
	}
}

// Moves its target with the drag; IsDragging (the game's addition) is true while pressed.
public class UIDragObject : MonoBehaviour
{
	public Transform target;

	public bool IsDragging { get; private set; }

	void OnPress(bool pressed)
	{
		IsDragging = pressed;
	}

	void OnDrag(Vector2 delta)
	{
		if (target != null)
			target.localPosition += (Vector3)delta;
	}
}

public class UIDragPanelContents : MonoBehaviour
{
}

// A camera scrolled by dragging, with momentum and kept inside the widgets under rootForBounds.
public class UIDraggableCamera : MonoBehaviour
{
	public Transform rootForBounds;
	public Vector2 scale = Vector2.one;

	Vector2 mMomentum;
	bool mPressed;

	public Vector2 currentMomentum { get { return mMomentum; } set { mMomentum = value; } }

	public void Press(bool isPressed)
	{
		mPressed = isPressed;
		if (isPressed)
		{
			mMomentum = Vector2.zero;
			SpringPosition sp = GetComponent<SpringPosition>();
			if (sp != null)
				sp.enabled = false;
		}
		else
			ConstrainToBounds(false);
	}

	public void Drag(Vector2 delta)
	{
		Vector2 offset = Vector2.Scale(delta, -scale);
		transform.localPosition += (Vector3)offset;
		mMomentum = Vector2.Lerp(mMomentum, mMomentum + offset * 0.35f, 0.67f);
	}

	void Update()
	{
		if (mPressed || mMomentum.magnitude <= 0.01f)
			return;
		float dt = Mathf.Min(Time.unscaledDeltaTime, 1f), damp = 1f - 9f * 0.001f;
		Vector2 offset = Vector2.zero;
		for (int ms = Mathf.RoundToInt(dt * 1000f); ms > 0; ms--)
		{
			offset += mMomentum * 0.06f;
			mMomentum *= damp;
		}
		transform.localPosition += (Vector3)offset;
		ConstrainToBounds(false);
	}

	// Moves the camera (at once, or by a spring) so its view does not leave the content's bounds.
	public bool ConstrainToBounds(bool immediate)
	{
		Camera cam = GetComponent<Camera>();
		if (rootForBounds == null || rootForBounds.childCount == 0 || cam == null)
			return false;
		Bounds b = NGUIMath.CalculateAbsoluteWidgetBounds(rootForBounds);
		Rect v = cam.rect;
		Vector3 lo = cam.ScreenToWorldPoint(new Vector3(v.xMin * Screen.width, v.yMin * Screen.height, 0f));
		Vector3 hi = cam.ScreenToWorldPoint(new Vector3(v.xMax * Screen.width, v.yMax * Screen.height, 0f));
		Vector3 offset = Vector3.zero;
		for (int i = 0; i < 2; i++)
		{
			float excess = (b.max[i] - b.min[i]) - (hi[i] - lo[i]);
			if (excess > 0f)
			{
				lo[i] -= excess;
				hi[i] += excess;
			}
			if (b.min[i] < lo[i])
				offset[i] += lo[i] - b.min[i];
			if (b.max[i] > hi[i])
				offset[i] -= b.max[i] - hi[i];
		}
		if (offset.magnitude <= 0f)
			return false;
		if (immediate)
			transform.position -= offset;
		else
		{
			SpringPosition sp = GetComponent<SpringPosition>();
			if (sp == null)
				sp = gameObject.AddComponent<SpringPosition>();
			sp.target = transform.parent != null ? transform.parent.InverseTransformPoint(transform.position - offset) : transform.position - offset;
			sp.strength = 13f;
			sp.enabled = true;
		}
		return true;
	}
}

// Passes the presses and drags it receives to its draggable camera.
public class UIDragCamera : MonoBehaviour
{
	public UIDraggableCamera draggableCamera;

	void OnPress(bool isPressed)
	{
		if (enabled && draggableCamera != null)
			draggableCamera.Press(isPressed);
	}

	void OnDrag(Vector2 delta)
	{
		if (enabled && draggableCamera != null)
			draggableCamera.Drag(delta);
	}
}

// A text field: shows its text on its label and sends functionName(text) to eventReceiver on Return.
public class UIInput : MonoBehaviour
{
	public UILabel label;
	public GameObject eventReceiver;
	public string functionName = "OnSubmit";

	string mText = "";

	public bool selected { get; set; }

	public string text
	{
		get { return mText; }
		set
		{
			mText = value ?? "";
			if (label != null)
				label.text = mText;
		}
	}

	void OnSelect(bool isSelected)
	{
		selected = isSelected;
	}

	void Update()
	{
		if (selected && Input.GetKeyDown(KeyCode.Return) && eventReceiver != null)
			eventReceiver.SendMessage(functionName, mText, SendMessageOptions.DontRequireReceiver);
	}
}

public class UISlider : MonoBehaviour
{
	public delegate void OnValueChange(float val);

	public OnValueChange onValueChange;
	public int numberOfSteps;

	float mValue = 1f;

	// The value, clamped to 0..1 and snapped to the steps; a change is reported to onValueChange.
	public float sliderValue
	{
		get { return mValue; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (numberOfSteps > 1)
				v = Mathf.Round(v * (numberOfSteps - 1)) / (numberOfSteps - 1);
			if (v == mValue)
				return;
			mValue = v;
			onValueChange?.Invoke(v);
		}
	}
}

public class UICheckbox : MonoBehaviour
{
	public bool isChecked { get; set; }

	void OnClick()
	{
		isChecked = !isChecked;
	}
}

public class UIPopupList : MonoBehaviour
{
	public List<string> items = new List<string>();
	public string selection;
}
