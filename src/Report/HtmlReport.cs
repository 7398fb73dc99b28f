/*
 * Turns one ReportData into a single self-contained HTML file. Write copies the fields the page
 * needs into an anonymous payload and converts the per-bucket byte totals to gigabyte figures. It
 * serializes that payload to JSON, splices it into Template in place of the __DATA__ marker, and
 * writes the result to disk. The page's script then reads that one DATA object to fill the KPI
 * cards, the two tables and six Chart.js charts, and redraws them from the same object when a
 * language button is clicked. Nothing is kept between calls, so each Write is independent and
 * Template itself never changes.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Unicode;

namespace QuadeNia.App.Report;

/// <summary>
/// Génère un rapport HTML autonome (Chart.js via CDN) avec données embarquées.
///
/// Bilingue FR/EN piloté par un sélecteur de langue (toggle) : toute la donnée est
/// embarquée en JSON dans le HTML, le JS reconstruit l'affichage côté client.
/// Le HTML ne contient que des chemins de fichiers (noms de partages/fichiers),
/// jamais de contenu de fichier.
/// </summary>
public static class HtmlReport
{
    /// <summary>
    /// On load the script calls render("fr"). Each FR/EN button calls render again, which rewrites
    /// every text and table and lets renderCharts destroy the charts kept in the charts map before
    /// building new ones on the same canvases. The read-heavy table keeps rows whose GapGB exceeds
    /// 0.01, largest gap first, at most 20. Extensions and top files are cut to 15 and 20 in the
    /// order received, while servers are re-sorted by TotalGB. fmtSize picks the unit from
    /// gigabytes, so 2048 gives 2 TB and 0.5 gives 512 MB. Hot slices are total minus cold, floored
    /// at zero. Chart.js is fetched from the CDN when the page is opened.
    /// </summary>
    private const string Template = """
<!DOCTYPE html>
<html lang="fr">
<head>
<meta charset="UTF-8">
<meta name="viewport" content="width=device-width, initial-scale=1">
<title>Audit de stockage Caelum</title>
<script src="https://cdn.jsdelivr.net/npm/chart.js@4.4.0/dist/chart.umd.min.js"></script>
<style>
:root{--bg:#0a0a0f;--bg-deep:#050507;--card:#14141a;--border:#2a2a35;--text:#fafafa;--dim:#a3a3b0;--accent:#8b5cf6;--accent2:#a78bfa;--ok:#10b981;--warn:#f59e0b;--danger:#ef4444;}
*{box-sizing:border-box;}
body{font-family:-apple-system,BlinkMacSystemFont,"Segoe UI",Roboto,Arial,sans-serif;margin:0;background:var(--bg);color:var(--text);line-height:1.5;}
header{position:relative;background:linear-gradient(135deg,#1a1030 0%,#2a1758 55%,#3b1d7a 100%);color:#fff;padding:2.5rem 3rem;box-shadow:0 4px 24px rgba(0,0,0,.5);border-bottom:1px solid var(--border);}
header h1{margin:0;font-size:2.2rem;font-weight:700;letter-spacing:-.02em;}
header .subtitle{margin:.5rem 0 0;opacity:.9;font-size:1.05rem;color:var(--accent2);}
header .meta{margin-top:1rem;font-size:.85rem;opacity:.7;}
.brand{display:inline-flex;align-items:center;gap:.55rem;margin-bottom:.9rem;}
.brand svg{height:30px;width:auto;}
.brand .name{font-size:1.2rem;font-weight:600;}
.lang-switcher{position:absolute;top:1.5rem;right:2rem;display:flex;gap:.3rem;}
.lang-btn{background:rgba(255,255,255,.08);color:#fff;border:1px solid rgba(255,255,255,.2);border-radius:6px;padding:.35rem .8rem;font-size:.85rem;cursor:pointer;font-weight:600;font-family:inherit;}
.lang-btn:hover{background:rgba(255,255,255,.18);}
.lang-btn.active{background:var(--accent);color:#fff;border-color:var(--accent);}
main{max-width:1400px;margin:0 auto;padding:2rem 3rem;}
.kpis{display:grid;grid-template-columns:repeat(auto-fit,minmax(220px,1fr));gap:1.2rem;margin-bottom:2rem;}
.kpi{background:var(--card);border-radius:12px;padding:1.4rem 1.6rem;box-shadow:0 1px 3px rgba(0,0,0,.4);border:1px solid var(--border);border-left:4px solid var(--accent);}
.kpi.cold{border-left-color:var(--warn);}
.kpi.gap{border-left-color:var(--danger);}
.kpi.tier{border-left-color:var(--ok);}
.kpi .value{font-size:2rem;font-weight:700;line-height:1.1;}
.kpi .unit{font-size:.9rem;color:var(--dim);font-weight:500;}
.kpi .label{font-size:.85rem;color:var(--dim);margin-top:.4rem;text-transform:uppercase;letter-spacing:.5px;}
.kpi .sub{font-size:.8rem;color:var(--dim);opacity:.8;margin-top:.3rem;}
.section{background:var(--card);border:1px solid var(--border);border-radius:12px;padding:1.8rem 2rem;margin-bottom:1.5rem;box-shadow:0 1px 3px rgba(0,0,0,.4);}
.section h2{margin:0 0 1.3rem;font-size:1.25rem;font-weight:600;border-bottom:1px solid var(--border);padding-bottom:.6rem;}
.section-intro{color:var(--dim);font-size:.9rem;margin-top:-.5rem;}
.chart-subtitle{text-align:center;font-size:.95rem;color:var(--dim);margin-bottom:.5rem;}
.grid-2{display:grid;grid-template-columns:1fr 1fr;gap:1.5rem;}
@media(max-width:900px){.grid-2{grid-template-columns:1fr;}}
.chart-wrap{position:relative;height:320px;}
.chart-wrap.tall{height:420px;}
table{width:100%;border-collapse:collapse;font-size:.88rem;}
th{text-align:left;padding:.7rem .8rem;background:var(--bg-deep);color:var(--dim);font-weight:600;border-bottom:2px solid var(--border);font-size:.78rem;text-transform:uppercase;letter-spacing:.3px;}
td{padding:.6rem .8rem;border-bottom:1px solid var(--border);}
tr:hover td{background:rgba(139,92,246,.06);}
td.num{text-align:right;font-variant-numeric:tabular-nums;}
td.path{font-family:ui-monospace,SFMono-Regular,monospace;font-size:.78rem;color:var(--dim);max-width:600px;overflow:hidden;text-overflow:ellipsis;white-space:nowrap;}
.flag{display:inline-block;padding:.15rem .5rem;border-radius:4px;font-size:.72rem;font-weight:600;text-transform:uppercase;}
.flag-warn{background:rgba(245,158,11,.15);color:var(--warn);}
.insight{background:rgba(139,92,246,.08);border-left:4px solid var(--accent);padding:1rem 1.2rem;border-radius:6px;margin-bottom:1.5rem;font-size:.92rem;}
.tier-banner{background:rgba(16,185,129,.08);border:1px solid rgba(16,185,129,.3);border-radius:10px;padding:1.2rem 1.4rem;margin-bottom:1.5rem;}
.tier-banner .tb-title{font-weight:700;margin-bottom:.3rem;}
.tier-banner .tb-pct{color:var(--ok);font-weight:700;}
.tier-banner .tb-note{color:var(--dim);font-size:.85rem;margin-top:.4rem;}
code{background:rgba(255,255,255,.06);padding:.1rem .4rem;border-radius:4px;font-size:.85rem;color:var(--accent2);}
footer{text-align:center;padding:2rem;color:var(--dim);opacity:.7;font-size:.8rem;}
</style>
</head>
<body>
<header>
  <div class="lang-switcher"><button class="lang-btn active" data-lang="fr">FR</button><button class="lang-btn" data-lang="en">EN</button></div>
  <div class="brand">
    <svg xmlns="http://www.w3.org/2000/svg" viewBox="0 0 64 64" aria-hidden="true">
      <g stroke="#a78bfa" stroke-width="2.2" stroke-linecap="round" opacity="0.9" fill="none">
        <line x1="18" y1="46" x2="32" y2="30"/><line x1="32" y1="30" x2="46" y2="16"/><line x1="32" y1="30" x2="32" y2="52"/>
      </g>
      <circle cx="32" cy="52" r="3.6" fill="#8b5cf6"/><circle cx="32" cy="30" r="2.8" fill="#a78bfa"/>
      <circle cx="46" cy="16" r="2.4" fill="#a78bfa"/><circle cx="18" cy="46" r="2.2" fill="#a78bfa"/>
    </svg>
    <span class="name">Caelum</span>
  </div>
  <h1 id="title"></h1><p class="subtitle" id="subtitle"></p><p class="meta" id="meta"></p>
</header>
<main>
  <section class="kpis" id="kpis"></section>
  <div class="tier-banner" id="tierBanner"></div>
  <div class="insight" id="insight"></div>

  <section class="section">
    <h2 id="title-age"></h2>
    <p class="section-intro" id="intro-age"></p>
    <div class="grid-2">
      <div><h3 class="chart-subtitle" id="title-age-write"></h3><div class="chart-wrap tall"><canvas id="barAgeWrite"></canvas></div></div>
      <div><h3 class="chart-subtitle" id="title-age-access"></h3><div class="chart-wrap tall"><canvas id="barAgeAccess"></canvas></div></div>
    </div>
  </section>

  <section class="section">
    <h2 id="title-cold"></h2>
    <div class="grid-2">
      <div><h3 class="chart-subtitle" id="title-cold-write"></h3><div class="chart-wrap"><canvas id="donutWrite"></canvas></div></div>
      <div><h3 class="chart-subtitle" id="title-cold-access"></h3><div class="chart-wrap"><canvas id="donutAccess"></canvas></div></div>
    </div>
  </section>

  <section class="section"><h2 id="title-by-server"></h2><div class="chart-wrap tall"><canvas id="barServers"></canvas></div></section>
  <section class="section"><h2 id="title-by-ext"></h2><div class="chart-wrap tall"><canvas id="barExts"></canvas></div></section>

  <section class="section">
    <h2 id="title-readheavy"></h2><p class="section-intro" id="intro-readheavy"></p>
    <table><thead id="readheavy-head"></thead><tbody id="readheavy-body"></tbody></table>
  </section>
  <section class="section">
    <h2 id="title-topfiles"></h2>
    <table><thead id="topfiles-head"></thead><tbody id="topfiles-body"></tbody></table>
  </section>
</main>
<footer id="footer"></footer>
<script>
const DATA = __DATA__;

// Libellés humains des 8 tranches, indexés par slug.
const BUCKET_LABELS = {
  fr: {lt_1m:"< 1 mois","1m_6m":"1-6 mois","6m_1y":"6 mois-1 an","1y_2y":"1-2 ans","2y_3y":"2-3 ans","3y_4y":"3-4 ans","4y_5y":"4-5 ans",gte_5y:">= 5 ans"},
  en: {lt_1m:"< 1 month","1m_6m":"1-6 months","6m_1y":"6 months-1 year","1y_2y":"1-2 years","2y_3y":"2-3 years","3y_4y":"3-4 years","4y_5y":"4-5 years",gte_5y:">= 5 years"}
};

const I18N = {
  fr: {
    title:"Audit de stockage Caelum", subtitle:"Analyse du stockage SMB existant",
    metaFmt:s=>s.servers+" serveurs · "+s.shares+" shares · "+s.files.toLocaleString("fr-FR")+" fichiers · Généré le "+s.date,
    kpiTotal:"Volume total", kpiTotalSub:n=>n.toLocaleString("fr-FR")+" fichiers",
    kpiColdW:"Cold by Write (>3 ans)", kpiColdA:"Cold by Access (>3 ans)", kpiPct:p=>p+"% du volume",
    kpiGap:"Gap (faux positifs)", kpiGapSub:"Vieux par mtime, encore lus",
    kpiTier:"Archivable au cloud", kpiTierSub:"Tiering Caelum suggéré",
    tierTitle:"Recommandation de tiering",
    tierBody:d=>"D'après le froid réel (non lu), nous estimons que <span class='tb-pct'>"+d.suggestedTieringPct+"%</span> de votre volume peut être archivé vers le cloud par Caelum, libérant d'autant votre stockage local.",
    tierNote:"Cette valeur pré-remplit le curseur « tiering » de l'outil de dimensionnement Caelum (export JSON).",
    insight:d=>"Lecture : "+d.coldWPct+"% du stockage n'a pas été modifié depuis 3 ans, mais seuls "+d.coldAPct+"% n'ont pas été lus. Les "+d.gapGB.toLocaleString("fr-FR")+" Go de gap représentent des fichiers anciens encore activement consultés — à ne pas archiver sans validation.",
    sectionAge:"Volume par tranche d'ancienneté", introAge:"Répartition du volume (Go) par âge des fichiers, en 8 tranches fines. À gauche : par date de MODIFICATION. À droite : par date d'ACCÈS réel. Plus la masse est à droite (vieux), plus le potentiel d'archivage est élevé.",
    subAgeWrite:"Par date de MODIFICATION (LastWriteTime)", subAgeAccess:"Par date d'ACCÈS réel (LastAccessTime)",
    seriesVolume:"Volume (Go)",
    sectionCold:"Répartition Cold / Hot", subColdW:"Par date de MODIFICATION", subColdA:"Par date d'ACCÈS réel",
    chartHotW:"Hot (modifié < 3 ans)", chartColdW:"Cold (> 3 ans)", chartHotA:"Hot (lu < 3 ans)", chartColdA:"Cold (non lu > 3 ans)",
    sectionByServer:"Volume et cold ratio par serveur", sectionByExt:"Top 15 extensions par volume",
    seriesTotal:"Volume total (Go)", seriesColdW:"Cold by Write (Go)", seriesColdA:"Cold by Access (Go)",
    sectionReadHeavy:"Read-Heavy Review — Extensions à valider manuellement",
    introReadHeavy:"Extensions souvent lues sans être modifiées (PDF de référence, images, CAO, templates). Un écart important entre Cold Write et Cold Access indique des faux positifs probables.",
    thExt:"Extension", thCount:"Fichiers", thVolume:"Volume", thColdW:"Cold Write 3Y", thColdA:"Cold Access 3Y", thGap:"Gap", thStatus:"Statut",
    sectionTopFiles:"Top 20 plus gros fichiers", thNum:"#", thPath:"Chemin", thSize:"Taille", thLwt:"Dernière modif", thLat:"Dernier accès",
    footer:s=>"Audit de stockage Caelum · Généré le "+s.date
  },
  en: {
    title:"Caelum Storage Audit", subtitle:"Existing SMB storage analysis",
    metaFmt:s=>s.servers+" servers · "+s.shares+" shares · "+s.files.toLocaleString("en-US")+" files · Generated "+s.date,
    kpiTotal:"Total volume", kpiTotalSub:n=>n.toLocaleString("en-US")+" files",
    kpiColdW:"Cold by Write (>3 years)", kpiColdA:"Cold by Access (>3 years)", kpiPct:p=>p+"% of volume",
    kpiGap:"Gap (false positives)", kpiGapSub:"Old by mtime, still read",
    kpiTier:"Cloud-archivable", kpiTierSub:"Suggested Caelum tiering",
    tierTitle:"Tiering recommendation",
    tierBody:d=>"Based on truly cold data (unread), we estimate that <span class='tb-pct'>"+d.suggestedTieringPct+"%</span> of your volume can be archived to the cloud by Caelum, freeing up that much local storage.",
    tierNote:"This value pre-fills the \"tiering\" slider of the Caelum sizing tool (JSON export).",
    insight:d=>"Key insight: "+d.coldWPct+"% of storage has not been modified in 3 years, but only "+d.coldAPct+"% has not been read. The "+d.gapGB.toLocaleString("en-US")+" GB gap represents old files still actively accessed — do not archive without validation.",
    sectionAge:"Volume by age bracket", introAge:"Volume distribution (GB) by file age, in 8 fine brackets. Left: by MODIFICATION date. Right: by actual ACCESS date. The more mass on the right (old), the higher the archival potential.",
    subAgeWrite:"By MODIFICATION date (LastWriteTime)", subAgeAccess:"By actual ACCESS date (LastAccessTime)",
    seriesVolume:"Volume (GB)",
    sectionCold:"Cold / Hot distribution", subColdW:"By MODIFICATION date", subColdA:"By actual ACCESS date",
    chartHotW:"Hot (modified < 3 years)", chartColdW:"Cold (> 3 years)", chartHotA:"Hot (read < 3 years)", chartColdA:"Cold (unread > 3 years)",
    sectionByServer:"Volume and cold ratio per server", sectionByExt:"Top 15 extensions by volume",
    seriesTotal:"Total volume (GB)", seriesColdW:"Cold by Write (GB)", seriesColdA:"Cold by Access (GB)",
    sectionReadHeavy:"Read-Heavy Review — Extensions requiring manual validation",
    introReadHeavy:"Extensions often read without being modified (reference PDFs, images, CAD, templates). A large gap between Cold Write and Cold Access indicates likely false positives.",
    thExt:"Extension", thCount:"Files", thVolume:"Volume", thColdW:"Cold Write 3Y", thColdA:"Cold Access 3Y", thGap:"Gap", thStatus:"Status",
    sectionTopFiles:"Top 20 largest files", thNum:"#", thPath:"Path", thSize:"Size", thLwt:"Last modified", thLat:"Last accessed",
    footer:s=>"Caelum Storage Audit · Generated "+s.date
  }
};

let charts = {};
function fmtGB(n,lang){return (n||0).toLocaleString(lang==="fr"?"fr-FR":"en-US",{maximumFractionDigits:2});}
function fmtSize(gb,lang){const loc=lang==="fr"?"fr-FR":"en-US";gb=gb||0;if(gb>=1024)return (gb/1024).toLocaleString(loc,{maximumFractionDigits:2})+" TB";if(gb>=1)return gb.toLocaleString(loc,{maximumFractionDigits:2})+" GB";if(gb>=0.001)return (gb*1024).toLocaleString(loc,{maximumFractionDigits:0})+" MB";return (gb*1024*1024).toFixed(0)+" KB";}
function escapeHtml(s){if(s==null)return "";return String(s).replace(/[&<>"]/g,c=>({"&":"&amp;","<":"&lt;",">":"&gt;",'"':"&quot;"})[c]);}
function fmtDate(s){if(!s)return "";return String(s).substring(0,19).replace("T"," ");}

function render(lang){
  document.documentElement.lang=lang;
  const t=I18N[lang], m=DATA.meta;
  document.title=t.title;
  document.getElementById("title").textContent=t.title;
  document.getElementById("subtitle").textContent=(m.clientName?m.clientName+" · ":"")+t.subtitle;
  document.getElementById("meta").textContent=t.metaFmt({servers:m.serverCount,shares:m.shareCount,files:m.totalFiles,date:m.generatedDate});

  document.getElementById("kpis").innerHTML=
    '<div class="kpi"><div class="value">'+fmtGB(m.totalGB,lang)+'<span class="unit"> Go</span></div><div class="label">'+t.kpiTotal+'</div><div class="sub">'+t.kpiTotalSub(m.totalFiles)+'</div></div>'+
    '<div class="kpi cold"><div class="value">'+fmtGB(m.coldWGB,lang)+'<span class="unit"> Go</span></div><div class="label">'+t.kpiColdW+'</div><div class="sub">'+t.kpiPct(m.coldWPct)+'</div></div>'+
    '<div class="kpi cold"><div class="value">'+fmtGB(m.coldAGB,lang)+'<span class="unit"> Go</span></div><div class="label">'+t.kpiColdA+'</div><div class="sub">'+t.kpiPct(m.coldAPct)+'</div></div>'+
    '<div class="kpi tier"><div class="value">'+m.suggestedTieringPct+'<span class="unit"> %</span></div><div class="label">'+t.kpiTier+'</div><div class="sub">'+t.kpiTierSub+'</div></div>'+
    '<div class="kpi gap"><div class="value">'+fmtGB(m.gapGB,lang)+'<span class="unit"> Go</span></div><div class="label">'+t.kpiGap+'</div><div class="sub">'+t.kpiGapSub+'</div></div>';

  document.getElementById("tierBanner").innerHTML='<div class="tb-title">'+t.tierTitle+'</div><div>'+t.tierBody(m)+'</div><div class="tb-note">'+t.tierNote+'</div>';
  document.getElementById("insight").textContent=t.insight(m);
  document.getElementById("title-age").textContent=t.sectionAge;
  document.getElementById("intro-age").textContent=t.introAge;
  document.getElementById("title-age-write").textContent=t.subAgeWrite;
  document.getElementById("title-age-access").textContent=t.subAgeAccess;
  document.getElementById("title-cold").textContent=t.sectionCold;
  document.getElementById("title-cold-write").textContent=t.subColdW;
  document.getElementById("title-cold-access").textContent=t.subColdA;
  document.getElementById("title-by-server").textContent=t.sectionByServer;
  document.getElementById("title-by-ext").textContent=t.sectionByExt;
  document.getElementById("title-readheavy").textContent=t.sectionReadHeavy;
  document.getElementById("intro-readheavy").textContent=t.introReadHeavy;
  document.getElementById("title-topfiles").textContent=t.sectionTopFiles;
  document.getElementById("footer").textContent=t.footer({date:m.generatedDate});

  const rh=(DATA.readHeavy||[]).filter(r=>(r.GapGB||0)>0.01).sort((a,b)=>(b.GapGB||0)-(a.GapGB||0)).slice(0,20);
  document.getElementById("readheavy-head").innerHTML="<tr><th>"+t.thExt+'</th><th class="num">'+t.thCount+'</th><th class="num">'+t.thVolume+'</th><th class="num">'+t.thColdW+'</th><th class="num">'+t.thColdA+'</th><th class="num">'+t.thGap+"</th><th>"+t.thStatus+"</th></tr>";
  document.getElementById("readheavy-body").innerHTML=rh.map(r=>{
    const loc=lang==="fr"?"fr-FR":"en-US";
    return "<tr><td><code>"+escapeHtml(r.Extension)+"</code></td>"+
      '<td class="num">'+(r.Count||0).toLocaleString(loc)+"</td>"+
      '<td class="num">'+fmtGB(r.TotalGB,lang)+" Go</td>"+
      '<td class="num">'+fmtGB(r.Cold3YWriteGB,lang)+" Go</td>"+
      '<td class="num">'+fmtGB(r.Cold3YAccessGB,lang)+" Go</td>"+
      '<td class="num"><strong>'+fmtGB(r.GapGB,lang)+" Go</strong></td>"+
      "<td>"+(r.ReviewFlag?'<span class="flag flag-warn">'+escapeHtml(r.ReviewFlag)+"</span>":"")+"</td></tr>";
  }).join("");

  const top20=(DATA.topFiles||[]).slice(0,20);
  document.getElementById("topfiles-head").innerHTML='<tr><th style="width:4%">'+t.thNum+"</th><th>"+t.thPath+'</th><th class="num">'+t.thSize+'</th><th class="num">'+t.thLwt+'</th><th class="num">'+t.thLat+"</th></tr>";
  document.getElementById("topfiles-body").innerHTML=top20.map((r,i)=>'<tr><td class="num">'+(i+1)+"</td>"+
    '<td class="path" title="'+escapeHtml(r.Path)+'">'+escapeHtml(r.Path)+"</td>"+
    '<td class="num">'+fmtSize(r.SizeGB,lang)+"</td>"+
    '<td class="num">'+escapeHtml(fmtDate(r.LastWriteTime))+"</td>"+
    '<td class="num">'+escapeHtml(fmtDate(r.LastAccessTime))+"</td></tr>").join("");

  renderCharts(lang);
  document.querySelectorAll(".lang-btn").forEach(b=>b.classList.toggle("active",b.dataset.lang===lang));
}

function renderCharts(lang){
  const t=I18N[lang], m=DATA.meta, ab=DATA.ageBuckets;
  const hotW=Math.max(0,m.totalGB-m.coldWGB), hotA=Math.max(0,m.totalGB-m.coldAGB);
  Object.values(charts).forEach(c=>c&&c.destroy()); charts={};

  const HOT="#10b981", COLDW="#f59e0b", COLDA="#8b5cf6", NEUTRAL="#3f3f52";
  const GRID="rgba(255,255,255,0.07)", TICK="#a3a3b0";
  Chart.defaults.color=TICK; Chart.defaults.borderColor=GRID;

  // Couleur des barres : tranches récentes neutres -> tranches anciennes accent
  // (visualise le "froid archivable" qui glisse vers la droite).
  const AGE_COLORS=["#3f3f52","#4b4b63","#6d5a8f","#7a5fb0","#8b5cf6","#a78bfa","#f59e0b","#ef4444"];
  const labels=ab.slugs.map(s=>BUCKET_LABELS[lang][s]||s);

  const ageOpts=axisTitle=>({
    responsive:true,maintainAspectRatio:false,
    scales:{y:{title:{display:true,text:axisTitle,color:TICK},grid:{color:GRID},ticks:{color:TICK}},x:{grid:{color:GRID},ticks:{color:TICK,maxRotation:45,minRotation:30}}},
    plugins:{legend:{display:false},tooltip:{callbacks:{label:ctx=>fmtGB(ctx.parsed.y,lang)+" Go"}}}
  });

  charts.ageW=new Chart(document.getElementById("barAgeWrite"),{type:"bar",
    data:{labels,datasets:[{label:t.seriesVolume,data:ab.writeGB,backgroundColor:AGE_COLORS,borderWidth:0}]},
    options:ageOpts(lang==="fr"?"Go":"GB")});
  charts.ageA=new Chart(document.getElementById("barAgeAccess"),{type:"bar",
    data:{labels,datasets:[{label:t.seriesVolume,data:ab.accessGB,backgroundColor:AGE_COLORS,borderWidth:0}]},
    options:ageOpts(lang==="fr"?"Go":"GB")});

  const donutOpts={responsive:true,maintainAspectRatio:false,cutout:"65%",
    plugins:{legend:{position:"bottom",labels:{padding:12,color:TICK,font:{size:13}}},
      tooltip:{callbacks:{label:ctx=>ctx.label+": "+fmtGB(ctx.parsed,lang)+" Go ("+(m.totalGB>0?(ctx.parsed/m.totalGB*100).toFixed(1):0)+"%)"}}}};
  charts.donutW=new Chart(document.getElementById("donutWrite"),{type:"doughnut",
    data:{labels:[t.chartHotW,t.chartColdW],datasets:[{data:[hotW,m.coldWGB],backgroundColor:[HOT,COLDW],borderWidth:2,borderColor:"#14141a"}]},options:donutOpts});
  charts.donutA=new Chart(document.getElementById("donutAccess"),{type:"doughnut",
    data:{labels:[t.chartHotA,t.chartColdA],datasets:[{data:[hotA,m.coldAGB],backgroundColor:[HOT,COLDA],borderWidth:2,borderColor:"#14141a"}]},options:donutOpts});

  const servers=(DATA.byServer||[]).slice().sort((a,b)=>(b.TotalGB||0)-(a.TotalGB||0));
  charts.servers=new Chart(document.getElementById("barServers"),{type:"bar",
    data:{labels:servers.map(r=>r.Server),datasets:[
      {label:t.seriesTotal,data:servers.map(r=>r.TotalGB||0),backgroundColor:NEUTRAL},
      {label:t.seriesColdW,data:servers.map(r=>r.Cold3YWriteGB||0),backgroundColor:COLDW},
      {label:t.seriesColdA,data:servers.map(r=>r.Cold3YAccessGB||0),backgroundColor:COLDA}]},
    options:{responsive:true,maintainAspectRatio:false,indexAxis:"y",
      scales:{x:{title:{display:true,text:lang==="fr"?"Go":"GB",color:TICK},grid:{color:GRID},ticks:{color:TICK}},y:{grid:{color:GRID},ticks:{color:TICK}}},
      plugins:{legend:{position:"top",labels:{color:TICK,font:{size:12}}},tooltip:{callbacks:{label:ctx=>ctx.dataset.label+": "+fmtGB(ctx.parsed.x,lang)+" Go"}}}}});

  const topExts=(DATA.extensions||[]).slice(0,15);
  charts.exts=new Chart(document.getElementById("barExts"),{type:"bar",
    data:{labels:topExts.map(r=>r.Extension),datasets:[
      {label:t.seriesTotal,data:topExts.map(r=>r.SizeGB||0),backgroundColor:NEUTRAL},
      {label:t.seriesColdW,data:topExts.map(r=>r.Cold3YWriteGB||0),backgroundColor:COLDW},
      {label:t.seriesColdA,data:topExts.map(r=>r.Cold3YAccessGB||0),backgroundColor:COLDA}]},
    options:{responsive:true,maintainAspectRatio:false,
      scales:{y:{title:{display:true,text:lang==="fr"?"Go":"GB",color:TICK},grid:{color:GRID},ticks:{color:TICK}},x:{grid:{color:GRID},ticks:{color:TICK}}},
      plugins:{legend:{position:"top",labels:{color:TICK,font:{size:12}}},tooltip:{callbacks:{label:ctx=>ctx.dataset.label+": "+fmtGB(ctx.parsed.y,lang)+" Go"}}}}});
}

document.querySelectorAll(".lang-btn").forEach(b=>b.addEventListener("click",()=>render(b.dataset.lang)));
render("fr");
</script>
</body>
</html>
""";

    /// <summary>
    /// Builds the payload by hand so the JSON carries exactly the names the page's script reads.
    /// Renaming an anonymous property here, or a property on the row types behind ByServer,
    /// Extensions, TopFiles or ReadHeavy, breaks the matching part of the report without any error
    /// at write time. Each bucket's bytes are divided by ReportData.GiB and rounded to two
    /// decimals, so a bucket holding 2.5 times GiB bytes becomes 2.5. The writeGB and accessGB
    /// arrays are matched to slugs by index, and the page supplies eight bar colours, so all of
    /// them must stay in the same bucket order.
    /// </summary>
    public static void Write(string path, ReportData d)
    {
        // Payload compact : on n'embarque que ce que le rapport consomme
        // (bytes -> Go ; graphe d'âge = 8 tranches + volume OCTETS en Go).
        var payload = new
        {
            meta = new
            {
                generatedDate = d.GeneratedDate,
                clientName = d.ClientName,   // null si non fourni -> pas de préfixe dans le sous-titre
                serverCount = d.ServerCount,
                shareCount = d.ShareCount,
                totalFiles = d.TotalFiles,
                totalGB = d.TotalGB,
                coldWGB = d.ColdWGB,
                coldAGB = d.ColdAGB,
                gapGB = d.GapGB,
                coldWPct = d.ColdWPct,
                coldAPct = d.ColdAPct,
                suggestedTieringPct = d.SuggestedTieringPct,
                lastAccessDisabledHint = d.LastAccessDisabledHint
            },
            ageBuckets = new
            {
                slugs = ReportData.BucketSlugs,   // slugs i18n -> libellés FR/EN côté JS
                writeGB = d.BucketBytesW.Select(b => Math.Round(b / ReportData.GiB, 2)).ToArray(),
                accessGB = d.BucketBytesA.Select(b => Math.Round(b / ReportData.GiB, 2)).ToArray(),
                writeCount = d.BucketCountW,
                accessCount = d.BucketCountA
            },
            summary = d.Summary,
            byServer = d.ByServer,
            extensions = d.Extensions,
            topFiles = d.TopFiles,
            readHeavy = d.ReadHeavy
        };

        // No naming policy is set, so the anonymous properties keep the camelCase written above
        // while the row objects keep their C# PascalCase names. That split is what the script
        // expects when it reads m.totalGB beside r.GapGB, r.Server or r.Path. Default options also
        // produce unindented output and write null members as null, which the script absorbs
        // through its || fallbacks and null checks. Serialization walks the whole payload at once,
        // so every row collection ends up in the file, even the parts the page trims to a top 15
        // or 20.
        string json = JsonSerializer.Serialize(payload, new JsonSerializerOptions
        {
            // Non-ASCII stays readable, but < > & ' are escaped, so a "</script>" in a path or
            // name cannot close the inline script.
            Encoder = JavaScriptEncoder.Create(UnicodeRanges.All)
        });

        // The JSON is a valid JavaScript expression, so it becomes the object literal assigned to
        // DATA inside the inline script. The marker appears once in Template. Replace returns a
        // new string, leaving the constant intact for the next call. Replace does not rescan what
        // it inserts, so a "__DATA__" that happens to sit inside a path or client name stays plain
        // text in the data.
        string html = Template.Replace("__DATA__", json);
        // UTF8Encoding(false) writes no byte-order mark, matching the page's UTF-8 meta tag.
        // WriteAllText creates or overwrites the file at path in one call with the fully built
        // string. I/O failures such as a missing directory or denied access surface as exceptions
        // to the caller, since nothing here catches them.
        File.WriteAllText(path, html, new UTF8Encoding(false));
    }
}
