/*
 * Checks the settings classes. These cover the per-mode dictionaries from PDIAlgParamsFactory and
 * how ChildAlgParams hands out its per-detector objects by name and takes them back. They also
 * cover the deep copies of Clone and Copy and the property order given by the type converter.
 * AllNames fixes the expected key order of a full ChildAlgParams dictionary and is used for the
 * AOI mode and for a clone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CyretixLib;
using Xunit;

namespace NORNERIO.Algo.PDI.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Clone_IsAnIndependentDeepCopy pairs each name with the member at the same index in its
        /// aOwn array.
        /// </summary>
        private static readonly string[] AllNames =
        {
            ALGNAMES.EXTERNAL, ALGNAMES.ALGMICRO, ALGNAMES.DL, ALGNAMES.STAIN, ALGNAMES.EPIWUHUA,
            ALGNAMES.HAZEDETECT, ALGNAMES.PITORBUMP, ALGNAMES.SHALLOWSCRATCHB, ALGNAMES.LARGEPARTICLE,
        };

        [Fact]
        public void GetPDIAlgParamList_GivesEachModeItsOwnSettings()
        {
            // AOI carries all nine settings, while Dark and PL carry four each, in the order
            // asserted.
            Dictionary<string, Dictionary<string, object>> dicModes = PDIAlgParamsFactory.GetPDIAlgParamList();

            Assert.Equal(new[] { "AOI", "Dark", "PL" }, dicModes.Keys);
            Assert.Equal(AllNames, dicModes["AOI"].Keys);
            Assert.Equal(new[] { ALGNAMES.EXTERNAL, ALGNAMES.ALGMICRO, ALGNAMES.STAIN, ALGNAMES.LARGEPARTICLE }, dicModes["Dark"].Keys);
            Assert.Equal(new[] { ALGNAMES.EXTERNAL, ALGNAMES.ALGMICRO, ALGNAMES.DL, ALGNAMES.STAIN }, dicModes["PL"].Keys);
            List<object> lsAll = dicModes.Values.SelectMany(d => d.Values).ToList();
            // A reference-based distinct count equal to the total shows no settings object is
            // shared between modes or between names.
            Assert.Equal(lsAll.Count, lsAll.Distinct(ReferenceEqualityComparer.Instance).Count());
            Assert.IsType<ParamAlgMicro>(dicModes["Dark"][ALGNAMES.ALGMICRO]);
        }

        [Fact]
        public void UpdateParamListByNames_HoldsOwnObjectsAndRejectsBadNames()
        {
            ChildAlgParams childParams = new ChildAlgParams();

            // Keys come back in the requested order, and the values are the object's own members,
            // so edits made through the dictionary reach them.
            Dictionary<string, object> dicParams = childParams.updateParamList(new[] { ALGNAMES.DL, ALGNAMES.EXTERNAL });

            Assert.Equal(new[] { ALGNAMES.DL, ALGNAMES.EXTERNAL }, dicParams.Keys);
            Assert.Same(childParams.m_paramDLModel, dicParams[ALGNAMES.DL]);
            Assert.Same(childParams.m_paramExternal, dicParams[ALGNAMES.EXTERNAL]);
            Assert.Throws<KeyNotFoundException>(() => childParams.updateParamList(new[] { "Unknown" }));
            Assert.Throws<ArgumentException>(() => childParams.updateParamList(new[] { ALGNAMES.DL, ALGNAMES.DL }));
        }

        [Fact]
        public void UpdateParamListByDictionary_ReplacesSettingsAndSwitchesOffAbsentDetectors()
        {
            ChildAlgParams childParams = new ChildAlgParams();
            childParams.m_paramWuHua.bCheckWuHua = true;
            childParams.m_paramHazeDetect.EnableCrackDefect = true;
            childParams.m_paramPitOrBump.EnablePitOrBump = true;
            childParams.m_paramSsShallowScratchB.EnableScratchDefect = true;
            childParams.m_paramSsShallowScratchB.EnableCrackDefect = true;
            childParams.m_paramLargeParticle.Enable = true;
            ParamAlgMicro paramMicro = new ParamAlgMicro { LightMinArea = 4 };
            ParamLargeParticle paramLarge = new ParamLargeParticle { Enable = true };

            // Only two names are passed. Those objects replace the members and the dictionary
            // entries, and each detector whose name is missing has its enable flag cleared,
            // including the ones set true above.
            childParams.updateParamList(new Dictionary<string, object>
            {
                { ALGNAMES.ALGMICRO, paramMicro },
                { ALGNAMES.LARGEPARTICLE, paramLarge },
            });

            Assert.Same(paramMicro, childParams.m_paramAlgMicro);
            Assert.Same(paramMicro, childParams.dicChildParams[ALGNAMES.ALGMICRO]);
            Assert.Same(paramLarge, childParams.m_paramLargeParticle);
            Assert.True(paramLarge.Enable);
            Assert.False(childParams.m_paramDLModel.bEnableDL);
            Assert.False(childParams.m_paramWuHua.bCheckWuHua);
            Assert.False(childParams.m_paramHazeDetect.EnableCrackDefect);
            Assert.False(childParams.m_paramPitOrBump.EnablePitOrBump);
            Assert.False(childParams.m_paramSsShallowScratchB.EnableScratchDefect);
            Assert.False(childParams.m_paramSsShallowScratchB.EnableCrackDefect);
            // A value of the wrong type for a name fails the cast instead of being stored.
            Assert.Throws<InvalidCastException>(() => childParams.updateParamList(
                new Dictionary<string, object> { { ALGNAMES.ALGMICRO, new ParamGross() } }));

            // The subset that updateParamList(names) hands out, edited and passed back.
            Dictionary<string, object> dicOwn = childParams.updateParamList(new[] { ALGNAMES.DL, ALGNAMES.PITORBUMP });
            ((ParamDLModel)dicOwn[ALGNAMES.DL]).bEnableDL = true;
            ((ParamPitOrBump)dicOwn[ALGNAMES.PITORBUMP]).EnablePitOrBump = true;
            // DL and pit-or-bump keep their edited flags. LARGEPARTICLE is absent this time, so
            // the object passed in earlier is switched off.
            childParams.updateParamList(dicOwn);
            Assert.True(childParams.m_paramDLModel.bEnableDL);
            Assert.True(childParams.m_paramPitOrBump.EnablePitOrBump);
            Assert.False(paramLarge.Enable);
        }

        [Fact]
        public void Clone_IsAnIndependentDeepCopyWhoseDictionaryHoldsItsProperties()
        {
            ChildAlgParams childParams = new ChildAlgParams();
            childParams.m_paramAlgMicro.LATLightThrF = 4.5f;
            childParams.m_paramExternal.nImgWidth = 640;
            childParams.m_paramExternal.nDirtyMaxBlobNum = 12;
            childParams.m_paramDLModel.ModelConfigFile = "Model.ini";
            childParams.m_paramSsShallowScratchB.EnableCrackDefect = true;

            // The source's members are changed first so the clone can be checked for carried-over
            // values.
            ChildAlgParams clone = (ChildAlgParams)childParams.Clone();

            Assert.Equal(4.5f, clone.m_paramAlgMicro.LATLightThrF);
            Assert.Equal(640, clone.m_paramExternal.nImgWidth);
            Assert.Equal(12, clone.m_paramExternal.nDirtyMaxBlobNum);
            Assert.Equal("Model.ini", clone.m_paramDLModel.ModelConfigFile);
            Assert.True(clone.m_paramSsShallowScratchB.EnableCrackDefect);
            Assert.Equal(AllNames, clone.dicChildParams.Keys);
            object[] aOwn = { clone.m_paramExternal, clone.m_paramAlgMicro, clone.m_paramDLModel, clone.m_paramStain,
                clone.m_paramWuHua, clone.m_paramHazeDetect, clone.m_paramPitOrBump, clone.m_paramSsShallowScratchB,
                clone.m_paramLargeParticle };
            // Each clone entry is the clone's own member and none is the source's object.
            for (int i = 0; i < AllNames.Length; i++)
            {
                Assert.Same(aOwn[i], clone.dicChildParams[AllNames[i]]);
                Assert.NotSame(childParams.dicChildParams[AllNames[i]], aOwn[i]);
            }
            // Writing to the clone must leave the source's value at 4.5.
            clone.m_paramAlgMicro.LATLightThrF = 9f;
            Assert.Equal(4.5f, childParams.m_paramAlgMicro.LATLightThrF);
        }

        [Fact]
        public void Copy_CopiesTheElementsOfListsDeeply()
        {
            FusionParam paramFusion = new FusionParam { mode = FUSIONMODE.DIC_DF_1 };
            // lsAffineParams is filled by a collection initializer, which adds to a list that the
            // new FusionCHParam must already hold.
            paramFusion.lsFusionCHParams.Add(new FusionCHParam { DNdistance = 2, lsAffineParams = { 1.5, 0, 3 } });

            FusionParam copy = (FusionParam)paramFusion.Copy();

            Assert.Equal(FUSIONMODE.DIC_DF_1, copy.mode);
            Assert.Equal(2, Assert.Single(copy.lsFusionCHParams).DNdistance);
            Assert.Equal(new[] { 1.5, 0, 3 }, copy.lsFusionCHParams[0].lsAffineParams);
            // A distinct element object shows the list was copied element by element, not just by
            // reference.
            Assert.NotSame(paramFusion.lsFusionCHParams[0], copy.lsFusionCHParams[0]);
        }

        [Theory]
        [InlineData(typeof(ParamAlgMicro), "AlgorithmType LightMinArea LightMaxArea LightDefectMaxNum DarkMinArea DarkMaxArea "
            + "DarkDefectMaxNum DefectErodeSize DefectDilateSize DefectOpenSize DefectCloseSize FilterDefectByEngeryAfterMerge "
            + "EDGEExtendSize MergeDistanceForSuperSize LATLightNSize LATLightThrF LATDarkNSize GLATDarkScaleFactor "
            + "GLATLightScaleFactor LATDarkThrF RSNRLightNSize RSNRLightThrF RSNRDarkNSize RSNRDarkThrF LATType RemoveBigDefect")]
        [InlineData(typeof(ParamLargeParticle), "Enable nDarkGray nLightGray nMinArea nMinCircularity dMaxAnisometry "
            + "dIndentValue dClosingValue nGeneralMode nImageType")]
        [InlineData(typeof(ParamDLModel), "ModelConfigFile bEnableDL ChippingConfigFile")]
        [InlineData(typeof(ParamGross), "bEnableDebug dEneryRatio")]
        public void PropertySorter_ListsByPropertyOrderThenName(Type type, string sExpected)
        {
            object settings = Activator.CreateInstance(type);

            // Properties are taken through the object's TypeConverter, the route a PropertyGrid
            // uses, so the expected string is the display order.
            PropertyDescriptorCollection pdc = TypeDescriptor.GetConverter(settings).GetProperties(settings);

            // The expected string is split on spaces and compared position by position, so order
            // matters, not just the set of names.
            Assert.Equal(sExpected.Split(' '), pdc.Cast<PropertyDescriptor>().Select(pd => pd.Name));
        }
    }
}
