-- New planet only, after the altitudes and the dirt ground are generated (SLua.CallLuaFile_GenerateGround).
-- Places the cities, then the ore fields around them and over the planet (items come from main.lua).

-- distances across the planet follow its size (2048 hexes around the equator by default)
local s = GWorld.sizeX / 2048

-- nb, altitudeMin, distToPoles (rows), distToLeftRight (columns), distToMountains, distToOtherCities
SWorld_LuaGeneration.GenerateCities(4, 2.5, 150 * s, 10, math.max(1, math.floor(8 * s)), 250 * s)

-- mineral, nbFields (per city), distToCitiesMin, distToCitiesMax, onOceans, nbHexesMin, nbHexesMax
SWorld_LuaGeneration.GenerateOre_PerCity_Dist(iron, 2, 4, 20, false, 15, 30)

-- mineral, nbFields, distToCitiesMinRate (0..1 of the land sorted by distance), onOceans, nbHexesMin, nbHexesMax
SWorld_LuaGeneration.GenerateOre_Global_Rate(iron, 20, 0.3, false, 20, 60)

-- mineral, nbFields, distToCitiesMin, onOceans, nbHexesMin, nbHexesMax
SWorld_LuaGeneration.GenerateOre_Global_Dist(iron, 10, math.floor(100 * s), true, 10, 40)

-- one easter egg and one racing flag, on a hex surrounded by dirt
SWorld_LuaGeneration.GenerateOneContent(alienShip, dirt, "alien ship")
SWorld_LuaGeneration.GenerateOneContent(racing, dirt, "racing flag")
