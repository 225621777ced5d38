/*
 * Each update asks the physics body for its current contacts and draws each one as a blue line
 * through the render manager's 3D line batch. The contacts are either with every body or only with
 * the body found on PairEntity. Each line starts at the contact point on the other body and runs
 * along its normal. When Clear is set the line list is emptied after drawing; otherwise lines from
 * earlier frames stay in it and are redrawn.
 */
using Evergine.Common.Graphics;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Framework.Managers;
using System;
using System.Collections.Generic;

namespace Evergine.Framework.Physics3D
{
    public class ContactTestBehavior : Behavior, IDisposable
    {
        [BindComponent(false)]
        public PhysicBody3D PhysicBody;

        [BindComponent(false)]
        public Collider3D collider;

        public bool Clear { get; set; } = true;

        private List<Line> contacts;

        private List<ContactPoint3D> contactList;

        private PhysicBody3D pairBody;

        public Entity PairEntity { get; set; }

        protected override void OnLoaded()
        {
            base.OnLoaded();

            this.contacts = new List<Line>();
            this.contactList = new List<ContactPoint3D>();
        }

        protected override bool OnAttached()
        {
            if (!base.OnAttached())
            {
                return false;
            }

            // The pair body is looked up only once, here, so PairEntity must be set before the
            // behavior attaches. With no entity, or no body on it, Update tests against all bodies
            // instead.
            this.pairBody = this.PairEntity?.FindComponent<PhysicBody3D>(false);

            return true;
        }

        public void Dispose()
        {
        }

        protected override void Update(TimeSpan gameTime)
        {
            this.contactList.Clear();

            if (this.pairBody == null)
            {
                this.PhysicBody.ContactTest(this.contactList);
            }
            else
            {
                this.PhysicBody.ContactPairTest(this.pairBody, this.contactList);
            }

            foreach (ContactPoint3D item in this.contactList)
            {
                this.contacts.Add(new Line(item.PositionOnOther, item.PositionOnOther + item.Normal, Color.Blue));
            }

            // Draw all the contacts
            if (this.Managers.RenderManager is RenderManager manager)
            {
                foreach (Line item in this.contacts)
                {
                    Line line = item;
                    manager.LineBatch3D.DrawLine(ref line);
                }
            }

            // Clearing after drawing keeps only this frame's contacts on screen; with Clear false
            // the list grows by every contact found each frame.
            if (this.Clear)
            {
                this.contacts.Clear();
            }
        }
    }
}
