/*
 * Drives one float property of an Image's material from a value set in the inspector, pushing it
 * at start and again whenever the value changes.
 */
using CYNOVIA.ProcessManagement;
using UnityEngine;
using UnityEngine.UI;

namespace CYNOVIA.Utils
{
    public class MaterialPropertyParameter : ManagedMonoBehaviour
    {
        [SerializeField]
        protected Image m_image;
        [SerializeField, ImageMaterialProperty("m_image")]
        protected string m_property;
        [SerializeField]
        protected float m_float;

        private float m_previousFloat;

        protected override void ManagedStart()
        {
            // The material is copied first, so SetFloat changes only this Image and not the shared
            // material asset.
            m_image.material = Instantiate(m_image.material);
            UpdateFloat();
        }

        public override void ManagedUpdate()
        {
            // The value is sent again only when it differs from the last one sent.
            if (m_float != m_previousFloat)
            {
                UpdateFloat();
            }
        }

        private void UpdateFloat()
        {
            m_image.material.SetFloat(m_property, m_float);
            m_previousFloat = m_float;
        }
    }
}
