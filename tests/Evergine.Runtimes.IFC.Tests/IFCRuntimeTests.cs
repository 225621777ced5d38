/*
 * Reads small IFC texts through IFCRuntime and checks the resulting model: meshes, vertex colours,
 * material slots and scale, plus, in the first test, static colliders that a physics ray hits.
 * ReadAsync fills the template's unit prefix, transparency and extra records, registers a DirectX
 * 11 context and presenter in a new application, and reads a temp copy of the text. ReadVertices
 * copies vertices out of a mesh's first buffer for colour checks.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Evergine.Bullet;
using Evergine.Common.Graphics;
using Evergine.Common.Graphics.VertexFormats;
using Evergine.Components.Graphics3D;
using Evergine.DirectX11;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Framework.Managers;
using Evergine.Framework.Physics3D;
using Evergine.Framework.Services;
using Evergine.Mathematics;
using Evergine.Runtimes.IFC.Helpers;
using Xunit;

namespace Evergine.Runtimes.IFC.Tests
{
    /// <summary>
    /// An IFC file read by IFCRuntime into a model whose meshes get static colliders the
    /// way the viewer's BIM import adds them.
    /// </summary>
    public class IFCRuntimeTests
    {
        /// <summary>
        /// A 1000 x 1000 square (two triangles) of a slab placed 2000 up and turned a quarter about
        /// Z (local X along world Y), coloured by a surface style; the unit prefix, transparency and extra records are filled per test.
        /// </summary>
        private const string Ifc = @"ISO-10303-21;
HEADER;
FILE_DESCRIPTION(('ViewDefinition [ReferenceView]'),'2;1');
FILE_NAME('slab.ifc','2024-01-01T00:00:00',(''),(''),'','','');
FILE_SCHEMA(('IFC4'));
ENDSEC;
DATA;
#1=IFCSIUNIT(*,.LENGTHUNIT.,{0},.METRE.);
#2=IFCUNITASSIGNMENT((#1));
#10=IFCCARTESIANPOINT((0.,0.,2000.));
#11=IFCDIRECTION((0.,1.,0.));
#12=IFCAXIS2PLACEMENT3D(#10,$,#11);
#13=IFCLOCALPLACEMENT($,#12);
#20=IFCCARTESIANPOINTLIST3D(((0.,0.,0.),(1000.,0.,0.),(1000.,1000.,0.),(0.,1000.,0.)));
#21=IFCTRIANGULATEDFACESET(#20,$,.F.,((1,2,3),(1,3,4)),$);
#22=IFCSHAPEREPRESENTATION($,'Body','Tessellation',(#21));
#23=IFCPRODUCTDEFINITIONSHAPE($,$,(#22));
#24=IFCSLAB('2O2Fr$t4X7Zf8NOew3FLOH',$,'Slab',$,$,#13,#23,$,.FLOOR.);
#40=IFCCOLOURRGB($,1.,0.5,0.);
#41=IFCSURFACESTYLERENDERING(#40,{1},$,$,$,$,$,$,.NOTDEFINED.);
#42=IFCSURFACESTYLE('Orange',.BOTH.,(#41));
#43=IFCSTYLEDITEM(#21,(#42),$);
{2}
ENDSEC;
END-ISO-10303-21;
";

        private class TestApplication : Application
        {
        }

        private static async Task<Model> ReadAsync(string unit, string transparency, string extra)
        {
            var application = new TestApplication();
            var graphicsContext = new DX11GraphicsContext();
            // The device is created before the context is registered, so the registered instance
            // already has it.
            graphicsContext.CreateDevice();
            application.Container.RegisterInstance<GraphicsContext>(graphicsContext);
            application.Container.RegisterInstance(new GraphicsPresenter());

            var path = Path.Combine(Path.GetTempPath(), $"slab_{Guid.NewGuid():N}.ifc");
            // Arguments map in order to {0} unit prefix, {1} transparency and {2} extra records.
            File.WriteAllText(path, string.Format(Ifc, unit, transparency, extra));
            try
            {
                return await IFCRuntime.Instance.Read(path);
            }
            finally
            {
                // Runs even when Read throws, so the temp file is removed either way.
                File.Delete(path);
            }
        }

        private static VertexPositionNormalColor[] ReadVertices(Mesh mesh)
        {
            var buffer = mesh.VertexBuffers[0];
            // Marshal.SizeOf gives the unmanaged stride, so vertex i starts at Data + i * size;
            // vertex 3, for example, starts at 3 * size.
            var size = Marshal.SizeOf<VertexPositionNormalColor>();
            return Enumerable.Range(0, buffer.VertexCount)
                .Select(i => Marshal.PtrToStructure<VertexPositionNormalColor>(buffer.Data + (i * size)))
                .ToArray();
        }

        [Fact]
        public async Task ReadModelInMillimetresGetsYUpMetreMeshesAndAStaticColliderARayHits()
        {
            // A MILLI prefix, transparency 0 and no extra records.
            var model = await ReadAsync(".MILLI.", "0.", string.Empty);

            // One flat-shaded mesh: a vertex per triangle corner, in the style's colour, opaque.
            var mesh = Assert.Single(Assert.Single(model.MeshContainers).Meshes);
            // Two triangles times three corners gives 6 vertices, none shared.
            Assert.Equal(6, mesh.VertexBuffers[0].VertexCount);
            Assert.Equal(6, mesh.IndexBuffer.IndexCount);
            Assert.Equal(IFCColorHelpers.OPAQUE_INDEX, mesh.MaterialIndex);
            // Style colour (1, 0.5, 0) becomes bytes 255, 127, 0, since 0.5 * 255 = 127.5 comes
            // out as 127.
            Assert.All(ReadVertices(mesh), v => Assert.Equal(new Color(255, 127, 0, 255), v.Color));

            // Instantiated and given colliders as the BIM import does.
            var assets = new AssetsService();
            Application.Current.Container.RegisterInstance(assets);
            // A default material under DefaultMaterialID with no active directives, for the mesh
            // entities to resolve when instantiated.
            assets.RegisterInstance<Material>(new Material(null) { Id = DefaultResourcesIDs.DefaultMaterialID, ActiveDirectivesNames = Array.Empty<string>() });
            var modelEntity = model.InstantiateModelHierarchy(assets);
            foreach (var ent in modelEntity.ChildEntities)
            {
                if (ent.FindComponent<MeshComponent>() != null)
                {
                    ent.AddComponent(new StaticBody3D())
                        .AddComponent(new MeshCollider3D() { IsConvex = false });
                }
            }

            var scene = new Scene();
            var entityManager = new EntityManager();
            scene.Managers.AddManager(entityManager);
            scene.Managers.AddManager(new BulletPhysicManager3D());
            entityManager.Add(modelEntity);
            // Initialize, Start and one 16 ms Update run before any ray is cast.
            scene.Initialize();
            scene.Start();
            scene.Update(TimeSpan.FromMilliseconds(16));

            // Millimetres to metres, IFC Z up to Y up and IFC +Y to -Z: the square lies at y = 2
            // over x in [-1, 0] and z in [-1, 0].
            var node = Assert.Single(modelEntity.ChildEntities);
            // The mesh's local bounds are moved by the node's world transform to get world-space
            // bounds.
            var bounds = BoundingBox.Transform(mesh.BoundingBox.Value, node.FindComponent<Transform3D>().WorldTransform);
            // Tracing the corners: scaling gives 0 to 1, and the placement lifts them to IFC z =
            // 2. Local X along world Y makes local Y point along IFC -X, so corner (1000, 0) goes
            // to IFC (0, 1, 2), which becomes (0, 2, -1); corner (0, 1000) goes to IFC (-1, 0, 2),
            // which becomes (-1, 2, 0).
            Assert.Equal(new Vector3(-1, 2, -1), bounds.Min, new Vector3Comparer());
            Assert.Equal(new Vector3(0, 2, 0), bounds.Max, new Vector3Comparer());

            var physics = scene.Managers.PhysicManager3D;
            // Starts above the middle of the square, at x = -0.5 and z = -0.5, and points straight
            // down.
            var down = new Ray(new Vector3(-0.5f, 10, -0.5f), -Vector3.UnitY);
            var hit = physics.RayCast(ref down, 100);
            Assert.True(hit.Succeeded);
            Assert.Equal(2, hit.Point.Y, 3);
            Assert.Same(node.FindComponent<StaticBody3D>(), hit.PhysicBody.BodyComponent);

            // x = 0.5 lies outside the square's [-1, 0] range, so the ray must miss.
            var beside = new Ray(new Vector3(0.5f, 10, -0.5f), -Vector3.UnitY);
            Assert.False(physics.RayCast(ref beside, 100).Succeeded);
        }

        [Fact]
        public async Task ColourMapColoursEachTriangleAndHighTransparencyPicksTheTransparentSlot()
        {
            // "$" leaves the unit without a prefix. The colour map's 1-based indices (2, 1) give
            // the first triangle blue and the second red.
            var model = await ReadAsync("$", "0.75", "#50=IFCCOLOURRGBLIST(((1.,0.,0.),(0.,0.,1.)));\n#51=IFCINDEXEDCOLOURMAP(#21,$,#50,(2,1));");

            var mesh = model.MeshContainers.Single().Meshes.Single();
            Assert.Equal(IFCColorHelpers.TRANSPARENT_INDEX, mesh.MaterialIndex);
            var colors = ReadVertices(mesh).Select(v => v.Color).ToArray();
            // Each triangle's three vertices share its colour: blue first, then red.
            Assert.Equal(Enumerable.Repeat(new Color(0, 0, 255, 255), 3).Concat(Enumerable.Repeat(new Color(255, 0, 0, 255), 3)), colors);

            // Without a unit prefix the model stays in metres.
            Assert.Equal(Vector3.One, model.AllNodes[0].Scale);

            // A file without the STEP header is refused, not read as an empty model.
            var text = Path.GetTempFileName();
            File.WriteAllText(text, "name;value\nslab;1\n");
            await Assert.ThrowsAsync<FormatException>(() => IFCRuntime.Instance.Read(text));
        }

        [Fact]
        public async Task ColourMapColoursEachPolygonalFaceWithAllItsTriangles()
        {
            // A second slab of two four-corner faces, each triangulated into two triangles.
            var model = await ReadAsync("$", "0.", "#60=IFCINDEXEDPOLYGONALFACE((1,2,3,4));\n#61=IFCINDEXEDPOLYGONALFACE((4,3,2,1));\n" +
                "#62=IFCPOLYGONALFACESET(#20,.F.,(#60,#61),$);\n#63=IFCSHAPEREPRESENTATION($,'Body','Tessellation',(#62));\n#64=IFCPRODUCTDEFINITIONSHAPE($,$,(#63));\n" +
                "#65=IFCSLAB('3O2Fr$t4X7Zf8NOew3FLOH',$,'Slab',$,$,#13,#64,$,.FLOOR.);\n" +
                "#66=IFCCOLOURRGBLIST(((1.,0.,0.),(0.,0.,1.)));\n#67=IFCINDEXEDCOLOURMAP(#62,$,#66,(2,1));");

            // Picks the second slab's mesh by its 12 vertices (2 faces * 2 triangles * 3 corners);
            // the first slab's mesh has 6.
            var mesh = model.MeshContainers.SelectMany(c => c.Meshes).Single(m => m.VertexBuffers[0].VertexCount == 12);
            var colors = ReadVertices(mesh).Select(v => v.Color).ToArray();
            // Map (2, 1) gives face one blue and face two red, each over the 6 vertices of its two
            // triangles.
            Assert.Equal(Enumerable.Repeat(new Color(0, 0, 255, 255), 6).Concat(Enumerable.Repeat(new Color(255, 0, 0, 255), 6)), colors);
        }

        private class Vector3Comparer : System.Collections.Generic.IEqualityComparer<Vector3>
        {
            /// <summary>
            /// A 1e-4 distance tolerance absorbs float rounding from the unit scale and the axis
            /// conversion.
            /// </summary>
            public bool Equals(Vector3 a, Vector3 b) => Vector3.Distance(a, b) < 1e-4f;

            /// <summary>
            /// A constant hash keeps hashing consistent with the tolerant Equals, since nearly
            /// equal vectors must hash alike.
            /// </summary>
            public int GetHashCode(Vector3 v) => 0;
        }
    }
}
