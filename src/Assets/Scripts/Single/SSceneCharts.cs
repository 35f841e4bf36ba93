/*
 * Shows two charts: gas pressure for SF6, NF3 and O2 on a log scale, and temperature on a linear
 * scale. Each is drawn with GL immediate mode into a temporary RenderTexture and copied into the
 * Texture2D that the chart's RawImage displays. Refresh runs on activation and again whenever the
 * planet day changes. It waits until the RawImage has a positive size. On the first successful
 * pass it builds the legends, zones, textures and axis texts through InitChart, then DrawChart
 * redraws both charts. Each chart's legends list holds the data series first and the zones after,
 * an order that DrawChart relies on when it indexes legends.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;



public class SSceneCharts : SSceneSingleton<SSceneCharts>
{
	/// <summary>
	/// Per-chart state; legend index datas.Length+iZone must match zone iZone, so AddZone may only
	/// be called after the series legends have been added.
	/// </summary>
	[Serializable]
	public class UIChartData
	{
		public class Zone
		{
			public float	min;
			public float	max;
			public CColor	colorMax;
			public CColor	colorMin;
		}

		public class Legend
		{
			public string		id;
			public bool			isCircle;
			public CColor		color;
			public GameObject	go;
			public Zone			zone;
		}


		public GameObject		rootPanel;
		public RawImage			rawImage;
		public GameObject		legendGoRef;
		public Text				textTemperatureRise;

		[HideInInspector] public List<Text>		_textsX;
		[HideInInspector] public List<Text>		_textsY;
		[HideInInspector] public List<Zone>		zones = new List<Zone>();
		[HideInInspector] public List<Legend>	legends = new List<Legend>();

		 
		public void AddZone(float min_, float max_, CColor colorMin_, CColor colorMax_, string id_)
		{
			zones.Add( new Zone{ min=min_, max=max_, colorMin=colorMin_, colorMax=colorMax_} );
			// A zone legend is drawn as a square in the zone's top colour and keeps a link to its
			// zone.
			legends.Add( new Legend{ id=id_, isCircle=false, color=colorMax_, zone=zones.Last() } );
		}
	}


	[Serializable]
	public class UIChartCommonData
	{
		public Material		material;
		public Text			prefabTextX_title;
		public Text			prefabTextY_title;
		public Text			prefabTextX_label;
		public Text			prefabTextY_label;
	}



	public UIChartData		chartPressure;
	public UIChartData		chartTemp;
	public UIChartCommonData chartCommon;

	public Sprite			spriteCircle;
	public Sprite			spriteSquare;

	public Color			colorLines = new CColor(50, 50, 50, 255).ColorGamma;


	/// <summary>
	/// Holds the last day seen; IsChanged triggers a redraw when the day moves on.
	/// </summary>
	controlValue<int>		controlDay;
	int2					_texturesSize;
	/// <summary>
	/// Starts true, so OnUpdate keeps calling Refresh until the layout gives the RawImage a real
	/// size.
	/// </summary>
	bool					_refreshDelayed = true;




	 
	#region ====================================== SSceneCharts API =================================== 
	
	/// <summary>
	/// Escape or cancel always closes the charts and reports the request as handled.
	/// </summary>
	public override bool TryCancel(bool isEscape)
	{
		Deactivate();
		return true;
	}

	protected override void OnDeactivate()
	{
		GAudio.uiBack.Play();
		base.OnDeactivate();
	}
	
	protected override void OnInit()
	{ 
	}

	protected override void OnActivate()
	{
		Refresh();
	}

	protected override void OnUpdate()
	{
		if( controlDay.IsChanged(SPlanet.Inst.GetDay()) || _refreshDelayed )
		{
			Refresh();
		}
	}
	 
	public void OnClickClose()
	{
		Deactivate();
	}

	#endregion
	 
	#region Private methods ================================= 
	
	void Refresh() 
	{ 
		// Both textures are twice the pressure chart's RawImage size; a 400×250 rect gives 800×500
		// pixels.
		_texturesSize = new int2(chartPressure.rawImage.rectTransform.rect.size * 2);
		_refreshDelayed = _texturesSize.x <= 0;

		if( _refreshDelayed )
		{
			Debug.Log("- Try to create chart textures size=" + _texturesSize);
			return;
		}
		 

		// First time ?
		if( chartPressure.rawImage.texture == null )
		{
			Debug.Log("- Create chart textures size=" + _texturesSize);
			
			
			chartPressure.legends.Add( new UIChartData.Legend{ id="UI_PRESSURE_CHART_SF6", color=new CColor(SMisc.ColorSaturate(GItems.itemSF6.colorItem, 0.3f)), isCircle=true} );
			chartPressure.legends.Add( new UIChartData.Legend{ id="UI_PRESSURE_CHART_NF3", color=new CColor(SMisc.ColorSaturate(GItems.itemNF3.colorItem, 0.3f)), isCircle=true} );
			chartPressure.legends.Add( new UIChartData.Legend{ id="UI_PRESSURE_CHART_O2", color=new CColor(SMisc.ColorSaturate(GItems.itemO2.colorItem, 0.3f)), isCircle=true} );

			chartTemp.legends.Add( new UIChartData.Legend{ id="UI_TEMP_CHART", color=new CColor(1, 0.1f, 0.1f, 1), isCircle=true } );

			// Search for field
			CItem_ContentField itemField = GItems.items.Find(x => x is CItem_ContentField) as CItem_ContentField;
			// The oxygen bounds of the first field item found define the farm O2 zone.
			chartPressure.AddZone(itemField.oxygenMin0, itemField.oxygenMin1, GColors.colorChartOxygenMin, GColors.colorChartOxygenMax, "UI_CHARTS_FARM_O2");

			chartTemp.AddZone( GPlanet.waterStartTemp, GPlanet.waterEndTemp, GColors.colorChartWaterMin, GColors.colorChartWaterMax, "UI_CHARTS_WATER");

			InitChart(chartPressure, "UI_CHARTS_PRESSURE");
			InitChart(chartTemp, "UI_CHARTS_TEMPERATURE");
		}


		// The pressure chart starts at 0.00001–0.02 on a log scale and temperature at −60–25 on a
		// linear scale; DrawChart may raise the top of either range.
		DrawChart(chartPressure, 0.00001f, 0.02f, true, GPlanet.dailySF6, GPlanet.dailyNF3, GPlanet.dailyO2);
		DrawChart(chartTemp, -60, 25, false, GPlanet.dailyTemperature);
	 
	}
	

	void InitChart(UIChartData chart, string axisYTitle_TextID)
	{
		// Refresh texts
		RefreshChartTexts(chart);


		// Create textures
		Texture2D textureChart = new Texture2D(_texturesSize.x, _texturesSize.y);
		// The texture is filled with white once, and every later DrawChart overwrites it
		// completely.
		chart.rawImage.texture = textureChart;
		 
		Color32[] pixels = textureChart.GetPixels32();
		for( int i=0 ; i<pixels.Length ; i++ )
		{
			pixels[i] = Color.white;
		}
		textureChart.SetPixels32(pixels);
		textureChart.Apply();
		 

		// X/Y texts
		RectTransform parentTransform = chart.rawImage.rectTransform;

		// Twelve labels per axis form a pool that the axis drawing methods position, then show or
		// hide.
		for( int i=0 ; i<12 ; i++ )
		{
			chart._textsX.Add( Instantiate(chartCommon.prefabTextX_label, parentTransform) );
			chart._textsY.Add( Instantiate(chartCommon.prefabTextY_label, parentTransform) );
		}

		// Two texels in normalized units, which is one UI unit because the texture is twice the
		// rect size.
		Vector2 pixel = new Vector2(2.0f/_texturesSize.x, 2.0f/_texturesSize.y);

		Text xTitle = Instantiate(chartCommon.prefabTextX_title, parentTransform);
		// The titles sit 5 of these units past the ends of the axes. Multiplying the normalized
		// coordinates by the rect size turns them into anchored positions.
		xTitle.rectTransform.anchoredPosition = GetTextureCoords(1 + 5*pixel.x, 0) * parentTransform.rect.size;
		xTitle.text = SLoc.Get("UI_CHARTS_YEARS");

		Text yTitle = Instantiate(chartCommon.prefabTextY_title, parentTransform);
		yTitle.rectTransform.anchoredPosition = GetTextureCoords(0, 1 + 5*pixel.y) * parentTransform.rect.size;
		yTitle.text = SLoc.Get(axisYTitle_TextID);
	}

	/// <summary>
	/// Runs on text refresh so legends are localized again through their ids.
	/// </summary>
	public override void RefreshTexts(bool firstTime = false)
	{
		base.RefreshTexts(firstTime);

		RefreshChartTexts(chartPressure);
		RefreshChartTexts(chartTemp);
	}

	void RefreshChartTexts(UIChartData chart)
	{
		// The template is passed as the second argument of DestroyChildren and is then hidden; one
		// clone is made for each legend.
		SMisc.DestroyChildren(chart.legendGoRef.transform.parent, chart.legendGoRef.transform);
		chart.legendGoRef.SetActive(false);


		// Legend
		for( int i=0 ; i<chart.legends.Count ; i++ )
		{
			UIChartData.Legend legend = chart.legends[i];

			legend.go = Instantiate(chart.legendGoRef, chart.legendGoRef.transform.parent);
			legend.go.GetComponentInChildren<Text>().text = SLoc.Get(chart.legends[i].id);
			legend.go.GetComponentInChildren<Image>().color = chart.legends[i].color.ColorGamma;
			legend.go.GetComponentInChildren<Image>().sprite = (chart.legends[i].isCircle) ? spriteCircle : spriteSquare;
			legend.go.SetActive(true);
		} 
	}

	/// <summary>
	/// Draws axes, then zones, then data lines, so each layer covers the one before. The result is
	/// read back from the active RenderTexture into the chart's Texture2D.
	/// </summary>
	void DrawChart(UIChartData chart, float valueMinDisplayed, float valueMaxDisplayed, bool isLog, params List<float>[] datas)
	{
		RenderTexture currentRT = RenderTexture.GetTemporary(_texturesSize.x, _texturesSize.y);
		RenderTexture.active = currentRT;
		 
		GL.Clear(false, true, Color.white);
		GL.PushMatrix();

		chartCommon.material.SetPass(0);
		GL.LoadOrtho();

		// The x range covers at least one year, plus a 10% margin; for example, 300 days per year
		// with 500 samples gives 550 displayed days.
		int nbDays_Displayed = (int)(Mathf.Max(GPlanet.daysPerYear, datas[0].Count) * 1.1f);
		// The top value is raised above the data maximum when needed: ×5 on a log scale, ×1.2 on a
		// linear one.
		valueMaxDisplayed = Mathf.Max(valueMaxDisplayed, GetDatasValueMax(datas) * ((isLog) ? 5 : 1.2f));


		GL.Begin(GL.QUADS);
		DrawAxisX(chart, datas[0], nbDays_Displayed);
		DrawAxisY(chart, valueMinDisplayed, valueMaxDisplayed, isLog);
		GL.End();


		// Zones
		for( int iZone=0 ; iZone<chart.zones.Count ; iZone++ )
		{
			// A zone and its legend appear only when the zone's minimum lies below the top value.
			// The zone's upper edge is clamped to that top, and the fill fades from colorMin at
			// the bottom to colorMax at the top.
			bool isFarValue = chart.zones[iZone].min < valueMaxDisplayed;
			chart.legends[datas.Length+iZone].go.SetActive(isFarValue);

			if( isFarValue )
			{
				GL.Begin(GL.QUADS);

				float yMin = GetChartY(valueMinDisplayed, valueMaxDisplayed, isLog, chart.zones[iZone].min);
				float yMax = GetChartY(valueMinDisplayed, valueMaxDisplayed, isLog, Mathf.Min(chart.zones[iZone].max, valueMaxDisplayed));

				GL.Color(chart.zones[iZone].colorMin.ColorLinear);
				GL.Vertex(GetTextureCoords(0, yMin));
				GL.Vertex(GetTextureCoords(1, yMin));
				GL.Color(chart.zones[iZone].colorMax.ColorLinear);
				GL.Vertex(GetTextureCoords(1, yMax));
				GL.Vertex(GetTextureCoords(0, yMax));

				GL.End();
			}
		}


		// Datas
		for( int i=0 ; i<datas.Length ; i++ )
		{
			GL.Begin(GL.TRIANGLES);
			GL.Color(chart.legends[i].color.ColorLinear);
			GLGraphLine(chart, datas[i], valueMinDisplayed, valueMaxDisplayed, isLog, nbDays_Displayed, 2);
			GL.End();
		}



		GL.PopMatrix();
		
		Texture2D textureChart = chart.rawImage.texture as Texture2D;
		// ReadPixels copies from RenderTexture.active, so it has to run before active is reset.
		textureChart.ReadPixels(new Rect(0, 0, _texturesSize.x, _texturesSize.y), 0, 0);
		textureChart.Apply(false);

		RenderTexture.active = null;
		RenderTexture.ReleaseTemporary(currentRT);
	}

	float GetDatasValueMax(List<float>[] datas)
	{
		float valueMax = 0;

		// The step is taken from the first series, which keeps each series to about 1000 samples;
		// 2500 values give a step of 3.
		int stepSample = Mathf.CeilToInt(datas[0].Count / 1000.0f);

		for( int i=0 ; i<datas.Length ; i++ )
		{
			for( int iValue=0 ; iValue<datas[i].Count ; iValue+=stepSample )
			{
				valueMax = Mathf.Max(datas[i][iValue], valueMax);
			}
		}

		return valueMax;
	}


	int DrawAxisX(UIChartData chart, List<float> data, int nbDays_Displayed)
	{
		// Dividing by 0.8 cancels the 0.8 scale in GetTextureCoords, so sizes given here come out
		// as 2 texels.
		Vector2 pixel = new Vector2(2.0f/_texturesSize.x, 2.0f/_texturesSize.y) / 0.8f;
		 
		// Draw horizontal line
		GLRect(GetTextureCoords(0, -pixel.y, 1, 2*pixel.y), colorLines);
		 
		// Draw vertical bars
		float nbYears_Displayed = (float)nbDays_Displayed / (float)GPlanet.daysPerYear;
		// Ticks fall on a power of ten no larger than the number of years shown; for example, 35
		// years gives ticks every 10. Because of that, there are at most 10 ticks, which fits the
		// 12-label pool.
		int search10 = Mathf.Max(1, (int)Mathf.Pow(10, Mathf.FloorToInt(Mathf.Log10(nbYears_Displayed))));

		int iText = 0;
		for( float year=0 ; year<nbYears_Displayed ; year += search10 )
		{
			GLRect(GetTextureCoords((float)year/nbYears_Displayed, -10*pixel.y, 2*pixel.x, 10*pixel.y), colorLines);

			chart._textsX[iText].rectTransform.anchoredPosition = GetTextureCoords((float)year/nbYears_Displayed, -pixel.y*12) * chart.rawImage.rectTransform.rect.size;
			chart._textsX[iText].text = year.ToString();
			iText ++;
		}

		for( int i=0 ; i<chart._textsX.Count ; i++ )
		{
			chart._textsX[i].gameObject.SetActive(i < iText);
		}

		return nbDays_Displayed;
	}
	
	void DrawAxisY(UIChartData chart, float valueMinDisplayed, float valueMaxDisplayed, bool isLog)
	{
		Vector2 pixel = new Vector2(2.0f/_texturesSize.x, 2.0f/_texturesSize.y) / 0.8f;

		// Draw vertical line
		GLRect(GetTextureCoords(-pixel.x, 0, 2*pixel.x, 1), colorLines);
		 
		// Draw horizontal bars
		float search10 = Mathf.Pow(10, SMisc.RoundToLower(Mathf.Log10(valueMaxDisplayed - valueMinDisplayed)));

		int iText = 0;
		for( float pressure=valueMinDisplayed ; pressure<valueMaxDisplayed ; )
		{
			float pressureLinear = GetChartY(valueMinDisplayed, valueMaxDisplayed, isLog, pressure);

			GLRect(GetTextureCoords(-10*pixel.x, pressureLinear, 10*pixel.x, 2*pixel.y), colorLines);
			
			// No grid line is drawn at the bottom value, where the axis already runs.
			if( pressure != valueMinDisplayed )
			{
				GLRect(GetTextureCoords(pixel.x, pressureLinear, 1, 2*pixel.y), new Color(0.8f, 0.8f, 0.8f));
			}
			
			chart._textsY[iText].gameObject.SetActive(true);
			chart._textsY[iText].rectTransform.anchoredPosition = GetTextureCoords(-pixel.x*12, pressureLinear) * chart.rawImage.rectTransform.rect.size;
			// Values of 1 or more are shown rounded up; smaller ones are rounded to 6 decimals.
			chart._textsY[iText].text = (pressure >= 1) ? Mathf.CeilToInt(pressure).ToString() : SMisc.Round(pressure, 6).ToString("0.#########");
			
			if( isLog )
			{
				// Light minor lines at 2× to 9× each decade, drawn only while they stay below the
				// top value.
				for( float k=2 ; k<10 && pressure*k<valueMaxDisplayed ; k++ )
				{
					pressureLinear = SMisc.Remap(Mathf.Log10(pressure*k), Mathf.Log10(valueMinDisplayed), Mathf.Log10(valueMaxDisplayed), 0, 1);
					GLRect(GetTextureCoords(pixel.x, pressureLinear, 1, 2*pixel.y), new Color(0.9f, 0.9f, 0.9f));
				}

				pressure *= 10;
			}
			else
			{
				pressure += search10;
			}
			
			iText++;
		}

		for( int i=0 ; i<chart._textsY.Count ; i++ )
		{
			chart._textsY[i].gameObject.SetActive(i < iText);
		}
	}
	
	/// <summary>
	/// Samples about 500 points. Each segment becomes two triangles, using a normal computed in
	/// pixel space so the line keeps its thickness on a non-square texture. A third triangle fills
	/// the joint on the side chosen by the sign of the cross product.
	/// </summary>
	void GLGraphLine(UIChartData chart, List<float> data, float valueMinDisplayed, float valueMaxDisplayed, bool isLog, int nbDays_Displayed, float thickness)
	{
		Vector2 pixel = new Vector2(2.0f/_texturesSize.x, 2.0f/_texturesSize.y) / 0.8f;
		Vector2 lineStart = Vector2.zero;
		Vector2 lineStartNormal = Vector2.zero;
		
		int stepSample = Mathf.CeilToInt(data.Count / 500.0f);

		for( int i=0 ; i<data.Count ; i+=stepSample )
		{
			float yLinear = GetChartY(valueMinDisplayed, valueMaxDisplayed, isLog, data[i]);
			
			// Points below the chart bottom are skipped and do not become a segment start.
			if( yLinear < 0 )
			{
				continue;
			}
			
			float xLinear = (float)i / (float)nbDays_Displayed;
			
			Vector2 lineEnd = GetTextureCoords(xLinear, yLinear);
			
			Vector2 lineDirection = (lineEnd*_texturesSize - lineStart*_texturesSize).normalized;
			Vector2 lineEndNormal = 0.5f * thickness * new Vector2(pixel.x*-lineDirection.y, pixel.y*lineDirection.x);
			
			// A lineStart at zero means no earlier point, so nothing is drawn until a second point
			// exists.
			if( i > 0 && lineStart != Vector2.zero )
			{
				GLTriangle(lineStart - lineEndNormal, lineStart + lineEndNormal, lineEnd + lineEndNormal);
				GLTriangle(lineStart - lineEndNormal, lineEnd + lineEndNormal, lineEnd - lineEndNormal);
				
				if( SMisc.Cross(lineEndNormal, lineStartNormal) > 0 )
				{
					GLTriangle(lineStart, lineStart + lineStartNormal, lineStart + lineEndNormal);
				}
				else
				{
					GLTriangle(lineStart, lineStart - lineStartNormal, lineStart - lineEndNormal);
				}
			}
			lineStartNormal = lineEndNormal;
			lineStart = lineEnd;
		}


		if( chart.textTemperatureRise != null )
		{
			// The temperature-rise label is placed at the last point drawn.
			chart.textTemperatureRise.rectTransform.anchoredPosition = lineStart * chartTemp.rawImage.rectTransform.rect.size;
			chart.textTemperatureRise.text = "+" + SMisc.Round(GPlanet.temperatureRise, 1) + "°";
		}
	}

	/// <summary>
	/// Maps a value to 0–1 on the chart's height. On a log scale, 0.001 in 0.00001–0.02 gives
	/// (−3+5)/(−1.699+5) ≈ 0.606.
	/// </summary>
	float GetChartY(float valueMinDisplayed, float valueMaxDisplayed, bool isLog, float value)
	{
		if( ! isLog )
		{
			return SMisc.Remap(value, valueMinDisplayed, valueMaxDisplayed, 0, 1);
		}
		else
		{
			return SMisc.Remap(Mathf.Log10(value), Mathf.Log10(valueMinDisplayed), Mathf.Log10(valueMaxDisplayed), 0, 1);
		}
	}


	Vector2 GetTextureCoords(float chartX, float chartY)
	{
		// Leaves a 10% margin on each side: chart 0–1 maps to 0.1–0.9.
		return new Vector2(0.1f + 0.8f*chartX, 0.1f + 0.8f*chartY);
	}

	Rect GetTextureCoords(float chartX, float chartY, float chartWidth, float chartHeight)
	{
		return new Rect(0.1f + 0.8f*chartX, 0.1f + 0.8f*chartY, chartWidth*0.8f, chartHeight*0.8f);
	}
	
	/// <summary>
	/// Sends four vertices, so it must be called between GL.Begin(GL.QUADS) and GL.End.
	/// </summary>
	void GLRect(Rect r, Color color)
	{
		GL.Color(color);
		GL.Vertex(new Vector3(r.x, r.y));
		GL.Vertex(new Vector3(r.xMax, r.y));
		GL.Vertex(new Vector3(r.xMax, r.yMax));
		GL.Vertex(new Vector3(r.x, r.yMax));
	}
	 
	/// <summary>
	/// Sends three vertices, for use inside GL.Begin(GL.TRIANGLES).
	/// </summary>
	void GLTriangle(Vector2 a, Vector2 b, Vector2 c)
	{
		GL.Vertex(a);
		GL.Vertex(b);
		GL.Vertex(c);
	}

	#endregion
}
