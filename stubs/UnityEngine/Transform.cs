// Stand-in for the game engine's transforms (Transform, RectTransform): parent, children, local
// and world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {

	public class Transform : Component, IEnumerable {
		Transform parentTransform;
		internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent {
			get { return parentTransform; }
			set { SetParent(value); }
		}

		public void SetParent(Transform newParent, bool worldPositionStays = true) {
			if (ReferenceEquals(newParent, parentTransform)) return;
			var worldPosition = position;
			var worldRotation = rotation;
			var wasActive = gameObject.activeInHierarchy;
			parentTransform?.children.Remove(this);
			parentTransform = newParent;
			newParent?.children.Add(this);
			if (worldPositionStays) {
				position = worldPosition;
				rotation = worldRotation;
			}
			Host.HierarchyChanged(gameObject, wasActive);
		}

		public Vector3 position {
			get { return parentTransform is null ? localPosition : parentTransform.TransformPoint(localPosition); }
			set { localPosition = parentTransform is null ? value : parentTransform.InverseTransformPoint(value); }
		}

		public Quaternion rotation {
			get { return parentTransform is null ? localRotation : parentTransform.rotation * localRotation; }
			set { localRotation = parentTransform is null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}

		public Vector3 up => rotation * Vector3.up;
		public Vector3 forward => rotation * Vector3.forward;
		public Vector3 right => rotation * Vector3.right;
		public int childCount => children.Count;

		public Transform GetChild(int index) => children[index];

		public Vector3 TransformPoint(Vector3 point) {
			var local = localPosition + localRotation * Vector3.Scale(localScale, point);
			return parentTransform is null ? local : parentTransform.TransformPoint(local);
		}

		public Vector3 InverseTransformPoint(Vector3 point) {
			var inParent = parentTransform is null ? point : parentTransform.InverseTransformPoint(point);
			var unrotated = Quaternion.Inverse(localRotation) * (inParent - localPosition);
			return new Vector3(unrotated.x / localScale.x, unrotated.y / localScale.y, unrotated.z / localScale.z);
		}

		public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;

		public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

		internal void TakeOver(Transform old) {
			owner = old.owner;
			localPosition = old.localPosition;
			localRotation = old.localRotation;
			localScale = old.localScale;
			parentTransform = old.parentTransform;
			parentTransform?.children.Insert(parentTransform.children.IndexOf(old), this);
			parentTransform?.children.Remove(old);
			children = old.children;
			foreach (var child in children) child.parentTransform = this;
		}
	}

	public class RectTransform : Transform {
		/// <summary>
		/// These are plain independent fields here, whereas in Unity sizeDelta is derived from
		/// offsetMax minus offsetMin, and setting one moves the others.
		/// </summary>
		public Vector2 offsetMin, offsetMax, sizeDelta;

		/// <summary>
		/// This maps straight to the x and y of localPosition and ignores the anchors and pivot
		/// that Unity measures anchoredPosition from.
		/// </summary>
		public Vector2 anchoredPosition {
			get { return localPosition; }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}
	}
}
